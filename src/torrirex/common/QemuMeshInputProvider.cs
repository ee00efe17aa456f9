/*
 * Sends the host mouse to a guest machine by raycasting onto a mesh collider and turning the hit's
 * texture UV into guest framebuffer pixels, while the base class keeps polling keys. PollInput
 * runs the base poll with mouse passing switched off, then PollMeshMouse gets the pointer from the
 * containing subscene, builds a ray, maps it through TryMapSurface, can reject low-alpha texels,
 * and sends the position and buttons. Every early exit calls ReleaseButtonsIfNeeded, which reads
 * the last guest position and button flags that the poll stores. OnDrawGizmos uses the same
 * mapping to mark the hit point.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityQemu;

namespace torrirex.common
{
    [MovedFrom(true, "Sketches")]
    [DisallowMultipleComponent]
    public class QemuMeshInputProvider : KeyMappedBasicInputProvider
    {
        [Tooltip("MeshCollider to raycast (needed for textureCoord UVs). Defaults to one on this object.")]
        [SerializeField]
        private MeshCollider? target;

        [SerializeField]
        [Min(0.01f)]
        private float maxDistance = 100f;

        [Tooltip("Guest framebuffer Y is top-left; mesh UVs are usually bottom-up.")]
        [SerializeField]
        private bool flipTextureV = true;

        [Header("Alpha Hit Test")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Minimum alpha on Alpha Source required to forward mouse input. 0 disables.")]
        private float alphaHitMinimumThreshold = 0f;

        [SerializeField]
        [Tooltip("Texture to sample (e.g. Blitter output, or the material's main tex). If unset, uses the hit renderer's main texture when available.")]
        private Texture? alphaSource = null;

        [Header("Cursor Gizmo")]
        [SerializeField]
        private bool showCursorGizmo = true;

        [SerializeField]
        private Color cursorGizmoColor = Color.cyan;

        [SerializeField]
        [Min(0.001f)]
        [Tooltip("Radius relative to the target collider's world-space bounds.")]
        private float cursorGizmoRadiusScale = 0.025f;

        /// <summary>
        /// The guest pixel and flags from the last successful poll, which ReleaseButtonsIfNeeded
        /// reads when the pointer later leaves the surface.
        /// </summary>
        private Vector2Int _lastGuestPosition;
        private bool _pointerWasInside;
        private bool _buttonsWerePressed;
        /// <summary>
        /// Scratch texture passed by ref to the alpha test and destroyed in OnDestroy.
        /// </summary>
        private Texture2D? _alphaSampleTex;

        private bool AlphaHitEnabled => alphaHitMinimumThreshold > 0f;

        /// <summary>Minimum alpha (0–1) on Alpha Source required to forward mouse input. 0 disables.</summary>
        public float AlphaHitMinimumThreshold
        {
            get => alphaHitMinimumThreshold;
            // Clamped into 0–1, so 1.5 becomes 1, and -0.2 becomes 0, which turns the alpha test
            // off.
            set => alphaHitMinimumThreshold = Mathf.Clamp01(value);
        }

        private void Reset()
        {
            target = GetComponent<MeshCollider>();
        }

        private void OnEnable()
        {
            // Covers components added by code, where Reset never ran.
            if (target == null)
                target = GetComponent<MeshCollider>();
        }

        private void OnDestroy()
        {
            DisplayCoordMap.DestroyScratchTexture(ref _alphaSampleTex);
        }

        protected override void PollInput(QemuInputFrame frame)
        {
            bool wantsMouse = passMouseInput;
            // Clears the flag so the base poll sees mouse input as off, leaving the mouse to
            // PollMeshMouse; the finally block restores it even if the base poll throws.
            passMouseInput = false;
            try
            {
                base.PollInput(frame);
            }
            finally
            {
                passMouseInput = wantsMouse;
            }

            if (wantsMouse)
                PollMeshMouse();
        }

        private void PollMeshMouse()
        {
            if (Machine == null)
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // A machine with no framebuffer size yet returns here without changing button state.
            int width = Machine.Width;
            int height = Machine.Height;
            if (width <= 0 || height <= 0)
                return;

            Subscene? containing = this.ContainingSubscene();
            if (!TryGetContainingPointer(containing, out Vector2 pointerPosition))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            containing.ScreenPointToRay(pointerPosition, out Ray ray);

            // A ray that misses the surface counts as leaving it, so any held buttons are released
            // in the guest.
            if (!TryMapSurface(ray, out RaycastHit hit, out Vector2 textureUv, out Texture? sampledTex))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            if (AlphaHitEnabled)
            {
                // An explicit Alpha Source overrides the renderer texture; if neither exists, the
                // alpha test is skipped and the input passes.
                Texture? alphaTex = alphaSource != null ? alphaSource : sampledTex;
                if (alphaTex != null
                    && !DisplayCoordMap.PassesAlphaHitTest(
                        alphaTex,
                        textureUv.x,
                        textureUv.y,
                        alphaHitMinimumThreshold,
                        ref _alphaSampleTex))
                {
                    ReleaseButtonsIfNeeded();
                    return;
                }
            }

            // Mesh hits are always clamped into the framebuffer, so UVs at or past the edges land
            // on edge pixels.
            Vector2Int guest = DisplayCoordMap.TextureUvToGuest(
                textureUv,
                width,
                height,
                flipTextureV: flipTextureV,
                clampToEdges: true);

            // Unity numbers the buttons 0 = left, 1 = right, 2 = middle, which is why middle reads
            // index 2.
            bool left = Input.GetMouseButton(0);
            bool middle = Input.GetMouseButton(2);
            bool right = Input.GetMouseButton(1);

            _lastGuestPosition = guest;
            _pointerWasInside = true;
            // Records whether any button is down, so a later miss knows a release is owed.
            _buttonsWerePressed = left || middle || right;
            SetMouseState(guest.x, guest.y, left, middle, right);
        }

        private bool TryMapSurface(
            Ray ray,
            out RaycastHit hit,
            out Vector2 textureUv,
            out Texture? sampledTexture)
        {
            // Prefers the renderer on the target collider's object, then this object's; the
            // texture comes from that renderer, or else the machine's own texture.
            Renderer? renderer = target != null
                ? target.GetComponent<Renderer>()
                : null;
            if (renderer == null)
                renderer = GetComponent<Renderer>();

            sampledTexture = DisplayCoordMap.GetMainTexture(renderer);
            if (sampledTexture == null && Machine != null)
                sampledTexture = Machine.Texture;

            return DisplayCoordMap.TryMapMeshTextureUv(
                target,
                ray,
                maxDistance,
                renderer,
                sampledTexture,
                out hit,
                out textureUv);
        }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying || !showCursorGizmo)
                return;

            MeshCollider? meshCollider = target != null ? target : GetComponent<MeshCollider>();
            if (meshCollider == null || !meshCollider.enabled || !meshCollider.gameObject.activeInHierarchy)
                return;

            Subscene? containing = this.ContainingSubscene();
            if (!TryGetContainingPointer(containing, out Vector2 pointerPosition))
                return;

            containing.ScreenPointToRay(pointerPosition, out Ray ray);

            if (!TryMapSurface(ray, out RaycastHit hit, out _, out _))
                return;

            // Scales the marker with the collider size: extents (1, 0.5, 0.1) have magnitude of
            // about 1.12, which at scale 0.025 gives a radius of about 0.028; 0.001 is the lower
            // limit.
            float radius = Mathf.Max(0.001f, meshCollider.bounds.extents.magnitude * cursorGizmoRadiusScale);
            Vector3 tangentU = Vector3.Cross(hit.normal, ray.direction).normalized * radius;
            // If the ray runs along the normal, the cross product is near zero, so world up is
            // used to build the first tangent instead.
            if (tangentU.sqrMagnitude < 0.0001f)
                tangentU = Vector3.Cross(hit.normal, Vector3.up).normalized * radius;
            // The second tangent is perpendicular to both the normal and the first one, so the two
            // lines form a cross lying flat on the surface.
            Vector3 tangentV = Vector3.Cross(hit.normal, tangentU).normalized * radius;

            Gizmos.color = cursorGizmoColor;
            Gizmos.DrawWireSphere(hit.point, radius * 0.5f);
            Gizmos.DrawLine(hit.point - tangentU, hit.point + tangentU);
            Gizmos.DrawLine(hit.point - tangentV, hit.point + tangentV);
        }

        private static bool TryGetContainingPointer(Subscene? containing, out Vector2 pointerPosition)
        {
            // With no subscene or a top-level one, the screen mouse is used and always counts as
            // available; nested subscenes may report no pointer.
            if (containing == null || containing.IsTopLevel)
            {
                pointerPosition = Subscene.ScreenMousePosition;
                return true;
            }

            return containing.TryGetMousePosition(true, out pointerPosition, out _);
        }

        private void ReleaseButtonsIfNeeded()
        {
            // Sends one all-buttons-up event at the last mapped guest pixel so the guest is not
            // left with a held button; clearing the flags stops it from repeating.
            if (_pointerWasInside && _buttonsWerePressed)
                SetMouseState(_lastGuestPosition.x, _lastGuestPosition.y, false, false, false);

            _pointerWasInside = false;
            _buttonsWerePressed = false;
        }
    }

    /// <summary>
    /// Keeps old component type names working as plain subclasses with no extra behavior.
    /// </summary>
    [Obsolete("Renamed to QemuMeshInputProvider.")]
    [DisallowMultipleComponent]
    public class QemuSurface3DInputProvider : QemuMeshInputProvider
    {
    }

    [Obsolete("Renamed to QemuMeshInputProvider.")]
    [DisallowMultipleComponent]
    public class Surface3DQemuInputProvider : QemuMeshInputProvider
    {
    }
}
