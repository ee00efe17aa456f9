/*
 * Builds a screen-space thickness texture for refractive volumes and binds it for shaders as
 * _RefractiveThickness. Each frame, RecordRenderGraph makes sure three downsampled render targets
 * exist, then records an unculled unsafe pass whose function runs DrawVolumes. DrawVolumes clears
 * the transmission target once. For each active volume, it then draws the volume's mesh into the
 * raw thickness target and blits that into transmission through the accumulate material. The
 * targets persist across frames, are recreated when the computed size changes, and are freed by
 * Dispose.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.RenderGraphModule.NativeRenderPassCompiler;
using UnityEngine.Rendering.Universal;

namespace torrirex.common
{
    public class RefractiveVolumePass : ScriptableRenderPass
    {
        static readonly int RefractiveThicknessId = Shader.PropertyToID("_RefractiveThickness");
        static readonly int AbsorptionDensityId = Shader.PropertyToID("_AbsorptionDensity");
        static readonly int AbsorptionColorId = Shader.PropertyToID("_AbsorptionColor");

        /// <summary>
        /// White with zero alpha, used to clear both transmission and, before each volume, the raw
        /// thickness target.
        /// </summary>
        static readonly Color k_Clear = new(1f, 1f, 1f, 0f);
        const string k_PassName = "RefractiveVolumeThickness";

        readonly Material _thicknessMaterial;

        readonly Material _accumulateMaterial;

        /// <summary>
        /// Read only for the downsample factor; when it is null, no downsampling is applied.
        /// </summary>
        RefractiveVolumeSettings _settings;

        RTHandle _rawThickness;

        RTHandle _transmission;

        /// <summary>
        /// Depth-only target paired with the raw thickness target during mesh draws, and sized like
        /// it.
        /// </summary>
        RTHandle _dummyDepth;

        ProfilingSampler _profiler = new(k_PassName);

        public RefractiveVolumePass(
            Material thicknessMaterial,
            Material accumulateMaterial,
            RefractiveVolumeSettings settings)
        {
            _thicknessMaterial = thicknessMaterial;
            _accumulateMaterial = accumulateMaterial;
            _settings = settings;
        }

        /// <summary>
        /// A new downsample factor takes effect when the next RecordRenderGraph calls
        /// EnsureResources.
        /// </summary>
        public void Setup(RefractiveVolumeSettings settings)
            => _settings = settings;

        /// <summary>
        /// Nulls the handles after releasing them, so a second call does nothing and the next
        /// EnsureResources reallocates.
        /// </summary>
        public void Dispose()
        {
            _rawThickness?.Release();
            _transmission?.Release();
            _dummyDepth?.Release();

            _rawThickness = null;
            _transmission = null;
            _dummyDepth = null;
        }

        void EnsureResources(
            RenderTextureDescriptor cameraDesc)
        {
            // Clamped to at least 1, so a zero or negative setting means full resolution.
            var downsample =
                Mathf.Max(1, _settings != null ? _settings.thicknessDownsample : 1);
            // Integer division truncates: a 1921x1080 camera with factor 2 gives 960x540, and the
            // outer Max keeps each side at least 1 pixel.
            var width = Mathf.Max(1, cameraDesc.width / downsample);
            var height = Mathf.Max(1, cameraDesc.height / downsample);

            // Only the raw target is checked, because all three are allocated together at the same
            // size.
            var needsReallocate =
                _rawThickness == null ||
                _rawThickness.rt == null ||
                _rawThickness.rt.width != width ||
                _rawThickness.rt.height != height;

            if (!needsReallocate)
            {
                return;
            }

            Dispose();

            var rawDesc = cameraDesc;
            rawDesc.width = width;
            rawDesc.height = height;
            // Keeps the camera size but strips depth, MSAA and mips and forces half-float RGBA, so
            // the thickness targets are single-sample colour textures.
            rawDesc.depthBufferBits = 0;
            rawDesc.msaaSamples = 1;
            rawDesc.graphicsFormat = GraphicsFormat.R16G16B16A16_SFloat;
            rawDesc.useMipMap = false;
            rawDesc.autoGenerateMips = false;

            // Dummy depth.
            var dummyDepthDesc = rawDesc;
            // Same size as the raw target, with no colour format and a 16-bit depth buffer.
            dummyDepthDesc.graphicsFormat = GraphicsFormat.None;
            dummyDepthDesc.depthBufferBits = 16;

            _rawThickness = RTHandles.Alloc(
                ref rawDesc,
                filterMode: FilterMode.Point,
                wrapMode: TextureWrapMode.Repeat,
                isShadowMap: false,
                anisoLevel: 1,
                mipMapBias: 0f,
                name: "_RefractiveRawThickness");

            // Shares the raw descriptor; its name matches the global property bound at the end of
            // DrawVolumes.
            _transmission = RTHandles.Alloc(
                ref rawDesc,
                FilterMode.Point,
                TextureWrapMode.Repeat,
                false,
                1,
                0f,
                "_RefractiveThickness");

            _dummyDepth = RTHandles.Alloc(
                ref dummyDepthDesc,
                filterMode: FilterMode.Point,
                wrapMode: TextureWrapMode.Repeat,
                isShadowMap: false,
                anisoLevel: 1,
                mipMapBias: 0f,
                name: "_RefractiveThicknessDepth");
        }

        static void DrawVolumes(
            CommandBuffer cmd,
            Material thicknessMaterial,
            Material accumulateMaterial,
            RTHandle rawThickness,
            RTHandle transmission,
            RTHandle dummyDepth)
        {
            // --- 1. Clear outer buffer (screen space thickness) ---
            cmd.SetRenderTarget(transmission, 0, CubemapFace.Unknown, -1);
            // Cleared once per frame, so every volume's blit builds on the same starting contents.
            cmd.ClearRenderTarget(false, true, k_Clear);

            // --- 2. Process each volume sequentially ---
            var volumes = RefractiveVolume.Active;
            Mesh drawMesh = default;
            Matrix4x4 worldMatrix = default;
            for (var i = 0; i < volumes.Count; i++)
            {
                var volume = volumes[i];
                // Unity's overloaded null check also skips destroyed components still left in the
                // list.
                if (volume == null || !volume.isActiveAndEnabled)
                {
                    continue;
                }

                if (!volume.TryGetDrawMesh(
                        out drawMesh,
                        out worldMatrix))
                {
                    // No drawable mesh found.
                    continue;
                }

                // A freshly cleared raw target per volume means the blit below carries only this
                // volume's thickness; the clear leaves the dummy depth untouched.
                cmd.SetRenderTarget(rawThickness, dummyDepth, 0, CubemapFace.Unknown, -1);
                cmd.ClearRenderTarget(false, true, k_Clear);

                var props = volume.GetPropertyBlock();
                props.SetColor(
                    AbsorptionColorId,
                    volume.AbsorptionColor);
                // Draws submesh 0 with shader pass 0 of the thickness material.
                cmd.DrawMesh(
                    drawMesh,
                    worldMatrix,
                    thicknessMaterial,
                    0,
                    0,
                    props);

                // Recorded as a global just before the blit, so each blit reads this volume's
                // density when the buffer later executes.
                cmd.SetGlobalFloat(
                    AbsorptionDensityId,
                    volume.AbsorptionDensity);
                Blitter.BlitCameraTexture(
                    cmd,
                    rawThickness,
                    transmission,
                    accumulateMaterial,
                    0);
            }

            // Bound even when no volume drew, in which case shaders see only the clear colour.
            cmd.SetGlobalTexture(
                RefractiveThicknessId,
                transmission);
        }

        public override void RecordRenderGraph(
            RenderGraph renderGraph,
            ContextContainer frameData)
        {
            var cameraData = frameData.Get<UniversalCameraData>();
            // Allocation happens outside the graph, so pass data carries the pass's persistent
            // handles directly.
            EnsureResources(cameraData.cameraTargetDescriptor);

            using var builder = renderGraph.AddUnsafePass<PassData>(
                k_PassName,
                out var passData);

            // Setup pass data.
            passData.thicknessMaterial = _thicknessMaterial;
            passData.accumulateMaterial = _accumulateMaterial;
            passData.rawThickness = _rawThickness;
            passData.transmission = _transmission;
            passData.dummyDepth = _dummyDepth;
            passData.profiler = _profiler;

            // The builder declares no graph resource reads or writes, so culling is disabled to
            // keep the pass from being dropped.
            builder.AllowPassCulling(false);
            builder.SetRenderFunc(
                (PassData data, UnsafeGraphContext context) =>
                {
                    // DrawVolumes takes a plain CommandBuffer, so the unsafe command buffer is
                    // unwrapped here.
                    var cmd = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);
                    using (new ProfilingScope(cmd, data.profiler))
                    {
                        DrawVolumes(
                            cmd,
                            data.thicknessMaterial,
                            data.accumulateMaterial,
                            data.rawThickness,
                            data.transmission,
                            data.dummyDepth);
                    }
                });
        }

        /// <summary>
        /// Holds copies of the pass fields for the render function, which runs after
        /// RecordRenderGraph returns.
        /// </summary>
        class PassData
        {
            internal Material thicknessMaterial;
            internal Material accumulateMaterial;
            internal RTHandle rawThickness;
            internal RTHandle transmission;
            internal RTHandle dummyDepth;
            internal ProfilingSampler profiler;
        }
    }
}
