/*
 * Wraps a Unity Camera so it renders into an assigned texture, into one it creates itself, or
 * straight to the screen when solo, and keeps a list of displays that show its output.
 * SyncCameraTarget is the single path that brings the owned texture, the camera's targetTexture
 * and the displays up to date. Setters and OnEnable call it, and OnDisable frees the owned
 * texture. Mouse queries use the raw screen position when the camera is top level and otherwise
 * ask the registered displays to map the pointer. ExecuteAlways makes it run in edit mode too.
 */
using System;
using System.Collections.Generic;
using TriInspector;
using UnityEngine;
using UnityEngine.Rendering;

namespace torrirex.common
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class SubsceneCamera : MonoBehaviour, ISubsceneView
    {
        /// <summary>
        /// Filled on first access to Camera; RequireComponent keeps a Camera on this object.
        /// </summary>
        private Camera _unityCamera;

        // Kept "public" for SerializedProperty/undo/appearance inspector plumbing.
        // User-facing render target access should go through OutputTexture.
        [SerializeField]
        [Tooltip("Use an assigned RenderTexture instead of an in-memory one generated for this camera.")]
        public bool useCustomRenderTexture;

        [SerializeField]
        public RenderTexture customRenderTexture;

        /// <summary>
        /// Texture this component creates and destroys; it is never the custom one.
        /// </summary>
        private RenderTexture _autoRenderTexture;

        [SerializeField]
        [Tooltip("Fixed settings for the in-memory RenderTexture.")]
        private RenderTextureSettings renderTextureSettings = CreateDefaultRenderTextureSettings();

        [Tooltip("When enabled, this camera renders directly to the screen instead of its render texture.")]
        public bool solo;

        public Camera Camera
        {
            get
            {
                if (_unityCamera == null)
                {
                    _unityCamera = GetComponent<Camera>();
                }
                return _unityCamera;
            }
        }

        private RenderTexture AutoRenderTexture => _autoRenderTexture;

        public RenderTexture OutputTexture
        {
            // Returns null when the custom flag is on with no texture assigned, which makes the
            // camera top level.
            get => useCustomRenderTexture ? customRenderTexture : _autoRenderTexture;
            set
            {
                // Assigning the owned texture back is ignored, because it would otherwise become
                // the custom texture and SyncCameraTarget's release step would destroy it.
                // Assigning null switches back to an owned texture.
                if (value != null && value == _autoRenderTexture) return;
                customRenderTexture = value;
                useCustomRenderTexture = value != null;
                SyncCameraTarget();
            }
        }

        public Vector2Int AutoRenderTextureSize
        {
            get
            {
                var settings = GetRenderTextureSettings();
                return new Vector2Int(settings.width, settings.height);
            }
            set
            {
                // Edits the shared settings object in place, clamping each side to at least 1, so
                // (0, 720) becomes (1, 720). It then syncs, which hands the new settings to
                // Ensure.
                var settings = GetRenderTextureSettings();
                settings.width = Mathf.Max(1, value.x);
                settings.height = Mathf.Max(1, value.y);
                SyncCameraTarget();
            }
        }

        private static RenderTextureSettings CreateDefaultRenderTextureSettings()
        {
            return new RenderTextureSettings
            {
                width = 1920,
                height = 1080,
                colorFormat = RenderTextureFormat.ARGB32,
                depthBufferBits = 24,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
        }

        private RenderTextureSettings GetRenderTextureSettings()
        {
            // Restores the defaults if the serialized settings are null.
            renderTextureSettings ??= CreateDefaultRenderTextureSettings();
            return renderTextureSettings;
        }

        private readonly List<ISubsceneDisplay> _displays = new List<ISubsceneDisplay>();

        public IReadOnlyList<ISubsceneDisplay> Displays => _displays;

        internal void RegisterDisplay(ISubsceneDisplay display)
        {
            // Null and repeated registrations are ignored, so each display is refreshed once per
            // sync.
            if (display != null && !_displays.Contains(display)) _displays.Add(display);
        }

        internal void UnregisterDisplay(ISubsceneDisplay display)
        {
            _displays.Remove(display);
        }

        /// <summary>
        /// Solo sends the camera to the screen by assigning no target texture.
        /// </summary>
        private RenderTexture EffectiveCameraTarget => solo ? null : OutputTexture;

        public bool IsTopLevel => EffectiveCameraTarget == null;

        public Subscene ContainingSubscene => Subscene.FindContaining(gameObject);

        void OnEnable()
        {
            SyncCameraTarget();
            Subscene.RequestAssignCameraPriorities(gameObject.scene);
            // The Subscene adopts this camera only if it sits on the Subscene's object or below
            // it.
            ContainingSubscene?.NotifyCameraEnabled(this);
        }

        void OnDisable()
        {
            ContainingSubscene?.NotifyCameraDisabled(this);
            // Frees only the owned texture; a custom texture stays with its owner.
            ReleaseAutoRenderTexture();
        }

        public void SyncCameraTarget()
        {
            // The owned texture must exist before it is assigned to the camera, and displays are
            // refreshed last so they see the final target.
            EnsureAutoRenderTexture();
            ApplyCameraTargetTexture();
            NotifyDisplays();
        }

        private void EnsureAutoRenderTexture()
        {
            if (useCustomRenderTexture)
            {
                // Switching to a custom texture frees the owned one.
                ReleaseAutoRenderTexture();
                return;
            }

            // The settings' Ensure receives the current texture, this object's name and the
            // destroy callback, and its result becomes the owned texture.
            _autoRenderTexture = GetRenderTextureSettings().Ensure(
                _autoRenderTexture,
                name,
                DestroyOwnedRenderTexture);
        }

        private void ApplyCameraTargetTexture()
        {
            if (Camera == null) return;

            var target = EffectiveCameraTarget;
            // Writes targetTexture only when it changes.
            if (Camera.targetTexture != target) Camera.targetTexture = target;
        }

        private void ReleaseAutoRenderTexture()
        {
            if (_autoRenderTexture == null) return;

            DestroyOwnedRenderTexture(_autoRenderTexture);
            _autoRenderTexture = null;
        }

        private void DestroyOwnedRenderTexture(RenderTexture rt)
        {
            if (rt == null) return;

            // Detaches the texture from the camera before releasing it.
            if (Camera != null && Camera.targetTexture == rt) Camera.targetTexture = null;
            rt.Release();

            // Destroy is deferred and only allowed in play mode, so edit mode uses
            // DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(rt);
            }
            else
            {
                DestroyImmediate(rt);
            }
        }

        private void NotifyDisplays()
        {
            foreach (var display in _displays)
            {
                display?.RefreshFromSource();
            }
        }

        public bool TryGetMousePosition(out Vector2 mousePosition)
        {
            return TryGetMousePosition(false, out mousePosition, out _);
        }

        public bool TryGetMousePosition(bool allowOutside, out Vector2 mousePosition, out bool isInside)
        {
            mousePosition = default;
            isInside = false;

            // A top-level camera draws to the screen, so the raw mouse position applies.
            if (IsTopLevel)
            {
                mousePosition = Subscene.ScreenMousePosition;
                isInside = true;
                return true;
            }

            if (_displays.Count == 0)
            {
                Debug.LogWarning($"[SubsceneCamera '{name}'] No displays registered.", this);
                return false;
            }

            bool hasOutsideHit = false;
            Vector2 outsideHitMousePosition = default;
            // Displays are asked in registration order. The first one reporting the pointer inside
            // wins, and otherwise the first position reported outside is kept.
            foreach (var display in _displays)
            {
                if (display != null && display.TryGetMousePositionInSourceSpace(out var displayMousePosition, out var displayIsInside))
                {
                    if (displayIsInside)
                    {
                        mousePosition = displayMousePosition;
                        isInside = true;
                        return true;
                    }

                    if (!hasOutsideHit)
                    {
                        outsideHitMousePosition = displayMousePosition;
                        hasOutsideHit = true;
                    }
                }
            }

            // An outside position is returned only when allowOutside is set, and isInside then
            // stays false.
            if (allowOutside && hasOutsideHit)
            {
                mousePosition = outsideHitMousePosition;
                return true;
            }

            return false;
        }
    }
}
