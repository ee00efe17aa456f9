/*
 * Sends the host mouse to a guest machine through a flat display quad: a camera ray hits the
 * quad's plane, and the hit becomes a texture UV and then a guest pixel. PollInput runs the base
 * key poll with mouse passing off, then PollQuadMouse finds the camera and pointer, maps the quad,
 * applies the edge mode, can run an alpha test, and sends position and buttons. Any failed step
 * goes through ReleaseButtonsIfNeeded, which uses the last guest position and button flags stored
 * by a successful poll to release held buttons once.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityQemu;

namespace torrirex.common
{
    [MovedFrom(true, "Sketches")]
    [DisallowMultipleComponent]
    public class QemuQuadInputProvider : KeyMappedBasicInputProvider
    {
        [Tooltip("Camera used for ScreenPointToRay. Defaults to Camera.main.")]
        [SerializeField]
        private Camera? eventCamera;

        [Tooltip("Transform of the display quad (Unity Quad mesh in local XY). Defaults to this object.")]
        [SerializeField]
        private Transform? quad;

        [Tooltip("Local-space width/height of the display (Unity default Quad = 1,1).")]
        [SerializeField]
        private Vector2 quadSize = Vector2.one;

        [SerializeField]
        [Min(0.01f)]
        private float maxDistance = 100f;

        [Tooltip("Require Inside: ignore plane hits outside the quad.\n" +
                 "Clamp To Edges: map outside hits onto the guest framebuffer edge.\n" +
                 "Allow Outside: forward unclamped coords (may be outside the guest framebuffer).")]
        [SerializeField]
        private QuadEdgeMode edgeMode = QuadEdgeMode.ClampToEdges;

        [Tooltip("Guest framebuffer Y is top-left; Unity quad UVs are bottom-up.")]
        [SerializeField]
        private bool flipTextureV = true;

        [Header("Alpha Hit Test")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Minimum alpha on Alpha Source required to forward mouse input while inside the quad. 0 disables. Outside-quad clamped hits skip this test.")]
        private float alphaHitMinimumThreshold = 0f;

        [SerializeField]
        [Tooltip("Texture to sample for alpha. If unset, uses the quad renderer's main texture.")]
        private Texture? alphaSource = null;

        /// <summary>
        /// State from the last forwarded poll, which ReleaseButtonsIfNeeded uses to release buttons
        /// at the last pixel.
        /// </summary>
        private Vector2Int _lastGuestPosition;
        private bool _pointerWasInside;
        private bool _buttonsWerePressed;
        private Texture2D? _alphaSampleTex;

        private bool AlphaHitEnabled => alphaHitMinimumThreshold > 0f;

        /// <summary>Minimum alpha (0–1) on Alpha Source required to forward mouse input. 0 disables.</summary>
        public float AlphaHitMinimumThreshold
        {
            get => alphaHitMinimumThreshold;
            // Clamped into 0–1; any value at or below 0 turns the alpha test off.
            set => alphaHitMinimumThreshold = Mathf.Clamp01(value);
        }

        private void Reset()
        {
            quad = transform;
            // Fills the size from this transform when the component is reset in the editor.
            quadSize = DisplayCoordMap.DefaultUnityQuadSize(transform);
        }

        private void OnDestroy()
        {
            DisplayCoordMap.DestroyScratchTexture(ref _alphaSampleTex);
        }

        protected override void PollInput(QemuInputFrame frame)
        {
            bool wantsMouse = passMouseInput;
            // Mouse passing is off during the base poll so it handles only keys; the finally block
            // puts the flag back even on an exception.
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
                PollQuadMouse();
        }

        private void PollQuadMouse()
        {
            if (Machine == null)
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            int width = Machine.Width;
            int height = Machine.Height;
            // Returns without changing button state while the machine reports no size.
            if (width <= 0 || height <= 0)
                return;

            Transform quadTransform = quad != null ? quad : transform;
            // With no camera assigned and no Camera.main, there is no ray, so held buttons are
            // released.
            Camera cam = eventCamera != null ? eventCamera : Camera.main;
            if (cam == null)
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            Subscene? containing = this.ContainingSubscene();
            Vector2 screenPos;
            bool hasPos;
            // Top-level or missing subscenes always use the screen mouse; nested ones may report
            // no pointer.
            if (containing == null || containing.IsTopLevel)
                (screenPos, hasPos) = (Subscene.ScreenMousePosition, true);
            else
                hasPos = containing.TryGetMousePosition(true, out screenPos, out _);

            if (!hasPos)
            {
                ReleaseButtonsIfNeeded();
                return;
            }
            if (!DisplayCoordMap.TryMapQuad(
                    cam,
                    screenPos,
                    quadTransform,
                    quadSize,
                    maxDistance,
                    out Vector2 textureUv,
                    out bool insideQuad))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // Edge mode decides what happens to hits outside the quad: they are rejected, moved
            // onto the edge, or passed through unchanged, and the UV is updated in place.
            if (!DisplayCoordMap.TryAcceptQuadUv(ref textureUv, insideQuad, edgeMode))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // Only hits inside the quad are tested, so clamped edge hits are never blocked by
            // alpha.
            if (insideQuad && AlphaHitEnabled)
            {
                Texture? alphaTex = ResolveAlphaTexture(quadTransform);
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

            Vector2Int guest = DisplayCoordMap.TextureUvToGuest(
                textureUv,
                width,
                height,
                flipTextureV: flipTextureV,
                clampToEdges: edgeMode != QuadEdgeMode.AllowOutside);

            // Unity button indices: 0 left, 1 right, 2 middle.
            bool left = Input.GetMouseButton(0);
            bool middle = Input.GetMouseButton(2);
            bool right = Input.GetMouseButton(1);

            _lastGuestPosition = guest;
            _pointerWasInside = true;
            _buttonsWerePressed = left || middle || right;
            SetMouseState(guest.x, guest.y, left, middle, right);
        }

        private Texture? ResolveAlphaTexture(Transform quadTransform)
        {
            if (alphaSource != null)
                return alphaSource;

            // Looks in order for _BaseMap, _MainTex and then mainTexture; the first property that
            // exists wins even if no texture is set on it, which then returns null and skips the
            // alpha test.
            Renderer? renderer = quadTransform.GetComponent<Renderer>();
            if (renderer == null || renderer.sharedMaterial == null)
                return null;

            if (renderer.sharedMaterial.HasProperty("_BaseMap"))
                return renderer.sharedMaterial.GetTexture("_BaseMap");
            if (renderer.sharedMaterial.HasProperty("_MainTex"))
                return renderer.sharedMaterial.GetTexture("_MainTex");

            return renderer.sharedMaterial.mainTexture;
        }

        private void ReleaseButtonsIfNeeded()
        {
            // Sends one button-up at the last mapped pixel if buttons were down, then clears the
            // flags so it happens only once per exit.
            if (_pointerWasInside && _buttonsWerePressed)
                SetMouseState(_lastGuestPosition.x, _lastGuestPosition.y, false, false, false);

            _pointerWasInside = false;
            _buttonsWerePressed = false;
        }
    }

    [Obsolete("Renamed to QemuQuadInputProvider.")]
    [DisallowMultipleComponent]
    public class QuadQemuInputProvider : QemuQuadInputProvider
    {
    }
}
