/*
 * Composites one or more source textures into a single RenderTexture and optionally hands the
 * result to a RawImage or a MeshRenderer. Each BlitPass picks its source (a plain texture, a
 * VirtualMachine's texture or a Subscene's output) and an optional material, and Blit runs the
 * passes in order into one destination. That destination is either an assigned RenderTexture or
 * one the component creates and sizes from the passes' sources. Blits are driven from LateUpdate,
 * from the OnTextureUpdated event of the first VirtualMachine found in the passes, or from both.
 * Hidden legacy fields are converted into passes once, when OnEnable finds a save with an older
 * schema number.
 */
using System;
using System.Collections.Generic;
using torrirex.common;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityQemu;

namespace Sketches
{
    /// <summary>
    /// Copies source texture(s) into a destination RenderTexture through optional materials.
    /// Each pass has its own source and optional material (plain copy when material is null).
    /// Blits in LateUpdate when blitEveryFrame is on. A pass with a VirtualMachine source also
    /// blits whenever that machine updates its texture.
    /// </summary>
    [ExecuteAlways]
    public sealed class Blitter : MonoBehaviour
    {
        public enum DestinationKind
        {
            RenderTexture = 0,
            RawImage = 1,
            MeshRenderer = 2,
        }

        /// <summary>
        /// One step of the composite; only the field matching sourceKind is read, so stale
        /// references left in the other fields after a kind change are ignored.
        /// </summary>
        [Serializable]
        public sealed class BlitPass
        {
            public enum SourceKind
            {
                Texture = 0,
                VirtualMachine = 1,
                Subscene = 2,
            }

            [SerializeField] public SourceKind sourceKind;
            [SerializeField] public Texture texture;
            [SerializeField] public VirtualMachine virtualMachine;
            [SerializeField] public Subscene subscene;
            /// <summary>Null = plain copy (no material).</summary>
            [Tooltip("Null = plain copy (no material).")]
            [SerializeField] public Material material;

            Texture VirtualMachineTexture => virtualMachine != null ? virtualMachine.Texture : null;
            Texture SubsceneTexture => subscene != null ? subscene.OutputTexture : null;

            public SourceKind Kind => sourceKind;
            public Texture Texture => texture;
            /// <summary>
            /// Returns null unless the kind is VirtualMachine, which keeps a leftover machine
            /// reference from being subscribed once the pass is switched to another kind.
            /// </summary>
            public VirtualMachine VirtualMachine => sourceKind == SourceKind.VirtualMachine ? virtualMachine : null;
            public Subscene Subscene => sourceKind == SourceKind.Subscene ? subscene : null;
            public Material Material => material;

            /// <summary>
            /// Picks the texture for the current kind; a missing VirtualMachine or Subscene yields
            /// null, and Blit then skips the pass.
            /// </summary>
            public Texture ResolveSource()
            {
                if (sourceKind == SourceKind.VirtualMachine)
                {
                    return virtualMachine != null ? virtualMachine.Texture : null;
                }

                if (sourceKind == SourceKind.Subscene)
                {
                    return subscene != null ? subscene.OutputTexture : null;
                }

                return texture;
            }

            public static BlitPass TexturePass(Texture tex, Material mat = null)
            {
                return new BlitPass
                {
                    sourceKind = SourceKind.Texture,
                    texture = tex,
                    material = mat,
                };
            }

            public static BlitPass VirtualMachinePass(VirtualMachine vm, Material mat = null)
            {
                return new BlitPass
                {
                    sourceKind = SourceKind.VirtualMachine,
                    virtualMachine = vm,
                    material = mat,
                };
            }

            public static BlitPass SubscenePass(Subscene source, Material mat = null)
            {
                return new BlitPass
                {
                    sourceKind = SourceKind.Subscene,
                    subscene = source,
                    material = mat,
                };
            }
        }

        [Tooltip(
            "Blit every LateUpdate. When a pass uses a VirtualMachine, that pass also triggers from OnTextureUpdated (earlier, before input). Prefer LateUpdate when a Texture pass is a video RT that must keep moving.")]
        [SerializeField]
        [FormerlySerializedAs("autoCaptureEveryFrame")]
        bool blitEveryFrame = true;

        [Tooltip(
            "Each pass blits its own source into the destination (in order). Example: (1) video texture, no material (2) VirtualMachine + chroma material.")]
        [SerializeField] BlitPass[] passes = Array.Empty<BlitPass>();

        [Tooltip(
            "Match the auto-created destination size to the source texture. When enabled, Width and Height in Render Texture Settings are ignored.")]
        [SerializeField] bool autoSizeDestination = true;

        [Tooltip("Fixed settings for the auto-created destination RenderTexture.")]
        [SerializeField] RenderTextureSettings renderTextureSettings = new RenderTextureSettings();

        /// <summary>
        /// Decides whether the result stays in a RenderTexture only or is also pushed to rawImage
        /// or meshRenderer after each blit.
        /// </summary>
        [SerializeField] DestinationKind destinationKind;
        [Tooltip("Use an assigned RenderTexture instead of auto-creating one. RawImage / MeshRenderer destinations always auto-create.")]
        [SerializeField] bool useCustomRenderTexture;
        [Tooltip("Destination RenderTexture.")]
        [SerializeField] RenderTexture destination;
        [SerializeField] RawImage rawImage;
        [Tooltip("Auto-creates a RenderTexture and applies it to this MeshRenderer (_BaseMap / _MainTex via MaterialPropertyBlock).")]
        [SerializeField] MeshRenderer meshRenderer;
        const int SchemaVersion = 2;

        /// <summary>
        /// Legacy source selector read only by MigrateLegacyToPasses, where the value 1 selects the
        /// VirtualMachine.
        /// </summary>
        [SerializeField, HideInInspector] int sourceKind;
        [SerializeField, HideInInspector] [FormerlySerializedAs("sourceTexture")] Texture source;
        [SerializeField, HideInInspector] VirtualMachine virtualMachine;
        [SerializeField, HideInInspector] Texture background;
        [SerializeField, HideInInspector] bool multipleMaterials;
        [SerializeField, HideInInspector] Material blitMaterial;
        [SerializeField, HideInInspector] Material[] blitMaterials;
        /// <summary>
        /// Saved schema number; EnsureSchema raises it to SchemaVersion so the legacy migration
        /// runs at most once per saved object.
        /// </summary>
        [SerializeField, HideInInspector] int _schemaVersion;

        /// <summary>
        /// Created and owned by this component; it is destroyed in OnDisable or when a custom
        /// destination takes over.
        /// </summary>
        RenderTexture _autoDestination;
        /// <summary>
        /// Only one machine is subscribed at a time, the first one found in the passes; later
        /// VirtualMachine passes are drawn but never trigger a blit.
        /// </summary>
        VirtualMachine _subscribedMachine;
        MaterialPropertyBlock _meshPropertyBlock;

        RenderTexture AutoDestination => _autoDestination;
        bool ShowCustomDestinationField => destinationKind == DestinationKind.RenderTexture && useCustomRenderTexture;
        bool UsesAutoDestinationSettings => destinationKind != DestinationKind.RenderTexture || !useCustomRenderTexture;
        /// <summary>
        /// Only a RenderTexture destination with useCustomRenderTexture set uses the assigned
        /// texture; RawImage and MeshRenderer always get an auto-created one.
        /// </summary>
        bool UsesAutoDestination => destinationKind == DestinationKind.RawImage
                                    || destinationKind == DestinationKind.MeshRenderer
                                    || (destinationKind == DestinationKind.RenderTexture && !useCustomRenderTexture);

        public Texture Source => ResolveSizeReference();
        /// <summary>
        /// May be null before the first successful Blit or after the component is disabled.
        /// </summary>
        public RenderTexture Destination => UsesAutoDestination ? _autoDestination : destination;
        public RenderTexture OutputTexture => Destination;
        public RawImage RawImage => destinationKind == DestinationKind.RawImage ? rawImage : null;
        public MeshRenderer MeshRenderer => destinationKind == DestinationKind.MeshRenderer ? meshRenderer : null;
        public BlitPass[] Passes { get => passes; set => passes = value; }

        /// <summary>
        /// Migration runs before the subscription because it may build the passes that TrySubscribe
        /// searches.
        /// </summary>
        void OnEnable()
        {
            EnsureSchema();
            // Falls back to a component on the same GameObject only when the reference is empty.
            if (destinationKind == DestinationKind.RawImage && rawImage == null)
            {
                rawImage = GetComponent<RawImage>();
            }

            if (destinationKind == DestinationKind.MeshRenderer && meshRenderer == null)
            {
                meshRenderer = GetComponent<MeshRenderer>();
            }

            TrySubscribe();
        }

        void OnDisable()
        {
            Unsubscribe();
            // The auto destination is destroyed here and recreated by the next Blit after
            // re-enabling.
            ReleaseAutoDestination();
        }

        void LateUpdate()
        {
            // Called every frame so edits to passes switch the subscription without re-enabling
            // the component.
            TrySubscribe();

            // Push-driven passes (e.g. VirtualMachine) already blit on OnTextureUpdated.
            if (_subscribedMachine != null && !HasPerFramePass()) return;

            if (blitEveryFrame)
            {
                Blit();
            }
        }

        void EnsureSchema()
        {
            // Saves older than schema 1 had no destinationKind, so it is inferred from whichever
            // target is assigned, with meshRenderer taking precedence over rawImage.
            if (_schemaVersion < 1)
            {
                if (meshRenderer != null)
                {
                    destinationKind = DestinationKind.MeshRenderer;
                }
                else if (rawImage != null)
                {
                    destinationKind = DestinationKind.RawImage;
                }
            }

            // Migrates only a save older than the current schema, and only while passes is empty, so
            // passes cleared later are not rebuilt from the hidden legacy fields.
            if (_schemaVersion < SchemaVersion && (passes == null || passes.Length == 0) && HasLegacyBlitData())
            {
                // Example: a background, multipleMaterials on with two materials and a
                // virtualMachine give three passes: background copy, then the machine through the
                // first material, then through the second.
                MigrateLegacyToPasses();
            }

            _schemaVersion = SchemaVersion;
        }

        bool HasLegacyBlitData()
        {
            return background != null
                   || blitMaterial != null
                   || virtualMachine != null
                   || source != null
                   || (blitMaterials != null && blitMaterials.Length > 0);
        }

        void MigrateLegacyToPasses()
        {
            var list = new List<BlitPass>();

            if (background != null)
            {
                list.Add(BlitPass.TexturePass(background));
            }

            // A save marked as VM-sourced but lacking a machine still goes through MakeLegacyPass,
            // which then falls back to a texture pass on source, possibly null.
            bool useVmSource = sourceKind == 1 || virtualMachine != null;

            if (multipleMaterials && blitMaterials != null && blitMaterials.Length > 0)
            {
                for (int i = 0; i < blitMaterials.Length; i++)
                {
                    list.Add(MakeLegacyPass(useVmSource, blitMaterials[i]));
                }
            }
            else if (blitMaterial != null || source != null || virtualMachine != null || useVmSource)
            {
                list.Add(MakeLegacyPass(useVmSource, blitMaterial));
            }

            passes = list.ToArray();
        }

        BlitPass MakeLegacyPass(bool useVm, Material mat)
        {
            // Uses the machine only if one is assigned; otherwise the legacy source texture is
            // used, even when null.
            if (useVm && virtualMachine != null)
            {
                return BlitPass.VirtualMachinePass(virtualMachine, mat);
            }

            return BlitPass.TexturePass(source, mat);
        }

        void TrySubscribe()
        {
            var machine = FindFirstVirtualMachine();
            // Nothing changes if the same machine, or no machine, is already the target; this
            // keeps the handler from being added twice.
            if (_subscribedMachine == machine) return;
            Unsubscribe();
            if (machine == null) return;
            machine.OnTextureUpdated += HandleTextureUpdated;
            _subscribedMachine = machine;
        }

        void Unsubscribe()
        {
            if (_subscribedMachine == null) return;
            // Detaching before clearing the reference prevents a replaced or disabled machine from
            // still triggering Blit.
            _subscribedMachine.OnTextureUpdated -= HandleTextureUpdated;
            _subscribedMachine = null;
        }

        void HandleTextureUpdated()
        {
            // Runs the full pass list, not only the machine's pass, so every source is redrawn on
            // each machine update.
            Blit();
        }

        VirtualMachine FindFirstVirtualMachine()
        {
            if (passes == null) return null;
            for (int i = 0; i < passes.Length; i++)
            {
                var pass = passes[i];
                if (pass == null) continue;
                var vm = pass.VirtualMachine;
                if (vm != null)
                {
                    return vm;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the texture field directly rather than ResolveSource, so a Texture pass counts as
        /// soon as a texture is assigned.
        /// </summary>
        bool HasPerFramePass()
        {
            if (passes == null) return false;
            for (int i = 0; i < passes.Length; i++)
            {
                var pass = passes[i];
                if (pass == null) continue;
                if (pass.Kind == BlitPass.SourceKind.Texture && pass.Texture != null) return true;
                if (pass.Kind == BlitPass.SourceKind.Subscene && pass.Subscene != null) return true;
            }

            return false;
        }

        /// <summary>
        /// Runs all blit passes in order: source → destination, then applies to RawImage / MeshRenderer.
        /// </summary>
        public void Blit()
        {
            // Each early return leaves the destination and display targets untouched.
            if (passes == null || passes.Length == 0) return;

            var sizeRef = ResolveSizeReference();
            // A null size reference means no pass has a source, so there is nothing to draw.
            if (sizeRef == null) return;

            var dest = ResolveDestination(sizeRef);
            if (dest == null) return;

            bool blitted = false;
            for (int p = 0; p < passes.Length; p++)
            {
                var pass = passes[p];
                if (pass == null) continue;
                var src = pass.ResolveSource();
                if (src == null) continue;

                var mat = pass.Material;
                if (mat != null)
                {
                    // Uses shader pass 0 of the material; Graphics.Blit scales the source to the
                    // destination size.
                    Graphics.Blit(src, dest, mat, 0);
                }
                else
                {
                    Graphics.Blit(src, dest);
                }

                blitted = true;
            }

            // Display targets are updated only when at least one pass actually wrote.
            if (blitted)
            {
                ApplyToDisplayTargets(dest);
            }
        }

        /// <summary>
        /// A VirtualMachine source wins even when it comes later; otherwise the first non-null
        /// source is used. Example: a 1920x1080 video pass followed by a 640x480 machine pass sizes
        /// the destination to 640x480 and the video is scaled into it.
        /// </summary>
        Texture ResolveSizeReference()
        {
            if (passes == null) return null;
            Texture candidate = null;
            for (int i = 0; i < passes.Length; i++)
            {
                var pass = passes[i];
                if (pass == null) continue;
                var tex = pass.ResolveSource();
                if (tex == null) continue;
                if (pass.Kind == BlitPass.SourceKind.VirtualMachine)
                {
                    return tex;
                }

                if (candidate == null)
                {
                    candidate = tex;
                }
            }

            return candidate;
        }

        RenderTexture ResolveDestination(Texture sizeReference)
        {
            if (!UsesAutoDestination)
            {
                // Switching to a custom texture frees the auto-created one so it is not kept alive
                // alongside.
                ReleaseAutoDestination();
                if (destination == null) return null;
                if (!destination.IsCreated())
                {
                    // An assigned RenderTexture may not have its GPU resource yet, so it is
                    // created before use.
                    destination.Create();
                }

                return destination;
            }

            EnsureAutoDestination(sizeReference);
            return _autoDestination;
        }

        void EnsureAutoDestination(Texture sizeReference)
        {
            if (renderTextureSettings == null)
            {
                renderTextureSettings = new RenderTextureSettings();
            }

            if (autoSizeDestination && sizeReference != null)
            {
                // The size is written into the shared settings only for the Ensure call and
                // restored in finally, even if Ensure throws, so the configured values survive.
                // Example: settings 1024x1024 and a 640x480 source call Ensure at 640x480, then
                // read 1024x1024 again.
                int savedWidth = renderTextureSettings.width;
                int savedHeight = renderTextureSettings.height;
                try
                {
                    renderTextureSettings.width = sizeReference.width;
                    renderTextureSettings.height = sizeReference.height;
                    // The existing texture and the release callback are passed in, and the
                    // returned texture replaces the stored one.
                    _autoDestination = renderTextureSettings.Ensure(
                        _autoDestination,
                        name + " Blitter",
                        ReleaseOwnedRenderTexture);
                }
                finally
                {
                    renderTextureSettings.width = savedWidth;
                    renderTextureSettings.height = savedHeight;
                }
            }
            else
            {
                _autoDestination = renderTextureSettings.Ensure(
                    _autoDestination,
                    name + " Blitter",
                    ReleaseOwnedRenderTexture);
            }
        }

        static void ReleaseOwnedRenderTexture(RenderTexture rt)
        {
            if (rt == null) return;
            rt.Release();
            // Destroy is not allowed outside play mode, and the component also runs in the editor,
            // so edit mode uses DestroyImmediate.
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(rt);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(rt);
            }
        }

        void ApplyToDisplayTargets(Texture tex)
        {
            switch (destinationKind)
            {
                // A plain RenderTexture destination needs nothing more; readers take it from
                // Destination or OutputTexture.
                case DestinationKind.RenderTexture:
                    break;
                case DestinationKind.RawImage:
                    ApplyToRawImage(tex);
                    break;
                case DestinationKind.MeshRenderer:
                    ApplyToMeshRenderer(tex);
                    break;
            }
        }

        void ApplyToRawImage(Texture tex)
        {
            if (rawImage == null) return;
            rawImage.texture = tex;
        }

        void ApplyToMeshRenderer(Texture tex)
        {
            if (meshRenderer == null || tex == null)
            {
                return;
            }

            if (_meshPropertyBlock == null)
            {
                _meshPropertyBlock = new MaterialPropertyBlock();
            }

            // Reading the current block first keeps other per-renderer properties already set on
            // it.
            meshRenderer.GetPropertyBlock(_meshPropertyBlock);
            _meshPropertyBlock.SetCompatibleMainTexture(tex);
            meshRenderer.SetPropertyBlock(_meshPropertyBlock);
        }

        void ReleaseAutoDestination()
        {
            if (_autoDestination == null) return;
            ReleaseOwnedRenderTexture(_autoDestination);
            _autoDestination = null;
        }
    }
}
