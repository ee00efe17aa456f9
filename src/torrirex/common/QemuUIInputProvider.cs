/*
 * Sends the host mouse to a guest machine through a UI RawImage, with an optional constraint rect
 * that limits or clamps the cursor and button presses. The constraint rect is filled from the
 * display's rect whenever it is empty, from Reset, OnEnable, OnValidate and the Display setter.
 * PollInput runs the base key poll with mouse passing off, then PollDisplayMouse gets the pointer
 * from the canvas's subscene, applies the constraint rect, maps it into the RawImage, can run an
 * alpha test, and sends position and buttons. Failed steps go through ReleaseButtonsIfNeeded,
 * which uses the stored last guest pixel and button flags.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityQemu;

namespace torrirex.common
{
    [MovedFrom(true, "Sketches")]
    [DisallowMultipleComponent]
    public class QemuUIInputProvider : KeyMappedBasicInputProvider
    {
        [SerializeField]
        [Tooltip("Rect used to map the host cursor into guest coordinates. Prefer the same active RawImage as the fluid overlay so brush and guest cursor stay aligned.")]
        private RawImage? display;

        [SerializeField]
        [Tooltip("Optional rect in the same containing space as the display. When set, enables clamp / click-bounds options below.")]
        private RectTransform? constraintRect;

        /// <summary>
        /// Lets values saved under the old field name load into this one.
        /// </summary>
        [FormerlySerializedAs("requirePointerInsideContainingDisplay")]
        [SerializeField]
        [Tooltip("Only move the guest cursor while the actual host cursor is inside Constraint Rect. When off, positions outside are extrapolated past the rect edge. Required when several providers share one VM, so each only drives the cursor over its own rect.")]
        private bool cursorUpdateInsideOnly;

        [SerializeField]
        [Tooltip("Clamp the guest cursor position into Constraint Rect (host cursor is never moved).")]
        private bool clampCursor;

        [SerializeField]
        [Tooltip("Only forward mouse buttons while the actual host cursor is inside Constraint Rect. Position updates still apply (optionally clamped).")]
        private bool clickInsideOnly = true;

        [Header("Alpha Hit Test")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Minimum display-texture alpha required to forward mouse input. 0 disables the test. Point display at a texture that already has the desired alpha (e.g. after a VirtualMachine.OnTextureUpdated blit).")]
        private float alphaHitMinimumThreshold = 0f;

        [Header("Cursor Gizmo")]
        [SerializeField]
        private bool showCursorGizmo = true;

        [SerializeField]
        private Color cursorGizmoColor = Color.cyan;

        [SerializeField]
        [Min(1f)]
        private float cursorGizmoRadiusPixels = 8f;

        /// <summary>
        /// Corner buffer for GetWorldCorners, shared by all instances and reused so gizmo drawing
        /// does not allocate.
        /// </summary>
        private static readonly Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// State from the last forwarded poll, which ReleaseButtonsIfNeeded reads after the pointer
        /// leaves.
        /// </summary>
        private Vector2Int _lastGuestPosition;
        private bool _pointerWasInside;
        private bool _buttonsWerePressed;
        private Texture2D? _alphaSampleTex;

        private bool HasConstraintRect => constraintRect != null;
        private bool ShouldShowClampCursor => HasConstraintRect && !cursorUpdateInsideOnly;

        /// <summary>
        /// Guest display. Assigning it fills an empty <see cref="ConstraintRect"/>
        /// with the display's RawImage rect.
        /// </summary>
        public RawImage? Display
        {
            get => display;
            set
            {
                display = value;
                AssignDefaultConstraintRect();
            }
        }

        public RectTransform? ConstraintRect
        {
            get => constraintRect;
            set => constraintRect = value;
        }

        public bool ClampCursor
        {
            get => clampCursor;
            set => clampCursor = value;
        }

        public bool ClickInsideOnly
        {
            get => clickInsideOnly;
            set => clickInsideOnly = value;
        }

        /// <summary>
        /// Only update the guest cursor while the host cursor is over the display / constraint rect.
        /// When off, positions outside are extrapolated past the rect edge.
        /// </summary>
        public bool CursorUpdateInsideOnly
        {
            get => cursorUpdateInsideOnly;
            set => cursorUpdateInsideOnly = value;
        }

        /// <summary>Use <see cref="CursorUpdateInsideOnly"/>.</summary>
        [Obsolete("Use CursorUpdateInsideOnly.")]
        public bool RequirePointerInsideContainingDisplay
        {
            get => cursorUpdateInsideOnly;
            set => cursorUpdateInsideOnly = value;
        }

        /// <summary>Minimum alpha (0–1) on the display texture required to forward mouse input. 0 disables.</summary>
        public float AlphaHitMinimumThreshold
        {
            get => alphaHitMinimumThreshold;
            // Clamped into 0–1; 0 or less turns the alpha test off.
            set => alphaHitMinimumThreshold = Mathf.Clamp01(value);
        }

        private void Reset()
        {
            if (display == null)
                display = GetComponent<RawImage>();
            AssignDefaultConstraintRect();
        }

        private void OnEnable()
        {
            AssignDefaultConstraintRect();
        }

        private void OnValidate()
        {
            // Keep rect in sync when display is assigned in the inspector.
            AssignDefaultConstraintRect();
        }

        /// <summary>
        /// When <see cref="ConstraintRect"/> is empty, use the display RawImage rect.
        /// Custom constraint rects are left untouched on display changes.
        /// </summary>
        private void AssignDefaultConstraintRect()
        {
            if (constraintRect == null && display != null)
                constraintRect = display.rectTransform;
        }

        private void OnDestroy()
        {
            DisplayCoordMap.DestroyScratchTexture(ref _alphaSampleTex);
        }

        protected override void PollInput(QemuInputFrame frame)
        {
            bool wantsMouse = passMouseInput;
            // The base poll runs with mouse passing off so it handles only keys; finally restores
            // the flag even if it throws.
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
                PollDisplayMouse();
        }

        private void PollDisplayMouse()
        {
            // Without a display there is nothing to map to, so it counts as leaving and held
            // buttons are released.
            if (Machine == null || display == null)
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            int width = Machine.Width;
            int height = Machine.Height;
            // Returns without changing button state while the machine has no size.
            if (width <= 0 || height <= 0)
                return;

            if (!TryResolveContainingMousePosition(out Vector2 rawMousePosition))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // Raw mouse for hit testing; optionally clamp into the constraint rect for the guest cursor.
            Vector2 mousePosition = rawMousePosition;
            // Stays true when there is no constraint rect, so the inside-only and
            // click-inside-only options then have no effect.
            bool containsMouse = true;
            if (HasConstraintRect)
            {
                if (!DisplayCoordMap.TryConstrainToRectTransform(
                        constraintRect!,
                        rawMousePosition,
                        clampToBounds: clampCursor && !cursorUpdateInsideOnly,
                        out mousePosition,
                        out containsMouse))
                {
                    ReleaseButtonsIfNeeded();
                    return;
                }
            }

            // Uses the unclamped containment result, so a clamped position does not count as
            // inside.
            if (cursorUpdateInsideOnly && !containsMouse)
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            Vector2 textureUv;
            // The possibly clamped position is mapped, which keeps a clamped cursor on the rect's
            // edge; the rect UV and the inside flag are not used.
            if (!DisplayCoordMap.TryMapRawImage(
                    display,
                    mousePosition,
                    out _,
                    out textureUv,
                    out bool insideDisplayRect))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // Tests display.texture directly, so the alpha must already be in the texture the
            // RawImage shows.
            if (alphaHitMinimumThreshold > 0f
                && !DisplayCoordMap.PassesAlphaHitTest(
                    display.texture,
                    textureUv.x,
                    textureUv.y,
                    alphaHitMinimumThreshold,
                    ref _alphaSampleTex))
            {
                ReleaseButtonsIfNeeded();
                return;
            }

            // RawImage UVs run bottom-up and the guest framebuffer top-down, so V is always
            // flipped here, and the result is clamped to the framebuffer.
            Vector2Int guest = DisplayCoordMap.TextureUvToGuest(
                textureUv,
                width,
                height,
                flipTextureV: true,
                clampToEdges: true);

            // For example, with click-inside-only on and the host cursor outside the rect, all
            // three buttons are sent as up while the position still updates.
            bool canClick = !clickInsideOnly || containsMouse;

            // Unity button indices: 0 left, 1 right, 2 middle.
            bool left = canClick && Input.GetMouseButton(0);
            bool middle = canClick && Input.GetMouseButton(2);
            bool right = canClick && Input.GetMouseButton(1);

            _lastGuestPosition = guest;
            _pointerWasInside = true;
            _buttonsWerePressed = left || middle || right;
            SetMouseState(guest.x, guest.y, left, middle, right);
        }

        private bool TryResolveContainingMousePosition(out Vector2 mousePosition)
        {
            // The subscene comes from the display's canvas, so a nested canvas reads the mouse
            // through its subscene, and anything else uses the screen mouse.
            Subscene? containing = DisplayCoordMap.ResolveSubsceneFromCanvas(display != null ? display.canvas : null);
            if (containing != null && !containing.IsTopLevel)
                return containing.TryGetMousePosition(true, out mousePosition, out _);

            mousePosition = Subscene.ScreenMousePosition;
            return true;
        }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying || !showCursorGizmo || display == null)
                return;

            if (!TryResolveContainingMousePosition(out Vector2 mousePosition))
                return;

            // Uses the raw pointer with no constraint rect, and draws only while it is over the
            // display.
            if (!DisplayCoordMap.TryMapRawImage(display, mousePosition, out Vector2 rectUv, out _, out bool insideRect)
                || !insideRect)
            {
                return;
            }

            RectTransform rectTransform = display.rectTransform;
            Rect rect = rectTransform.rect;
            // Turns the rect UV into a local point, e.g. UV (0.5, 0.5) on a rect from -100 to 100
            // gives the local origin.
            var localPoint = new Vector3(
                Mathf.Lerp(rect.xMin, rect.xMax, rectUv.x),
                Mathf.Lerp(rect.yMin, rect.yMax, rectUv.y),
                0f);

            Vector3 worldCenter = rectTransform.TransformPoint(localPoint);
            rectTransform.GetWorldCorners(_corners);
            // GetWorldCorners lists bottom-left then top-left, so this distance is the rect's
            // height in world units.
            float worldHeight = Vector3.Distance(_corners[0], _corners[1]);
            // Converts the pixel radius to world units: a rect 600 units tall spanning 6 world
            // units gives 8 × 6 / 600 = 0.08; the Max avoids dividing by zero on a flat rect.
            float worldRadius = cursorGizmoRadiusPixels * worldHeight / Mathf.Max(1f, rect.height);

            // The rect's own right and up axes keep the cross in the UI plane even if the canvas
            // is rotated.
            Vector3 rightAxis = rectTransform.TransformVector(Vector3.right).normalized * worldRadius;
            Vector3 upAxis = rectTransform.TransformVector(Vector3.up).normalized * worldRadius;

            Gizmos.color = cursorGizmoColor;
            Gizmos.DrawWireSphere(worldCenter, worldRadius * 0.5f);
            Gizmos.DrawLine(worldCenter - rightAxis, worldCenter + rightAxis);
            Gizmos.DrawLine(worldCenter - upAxis, worldCenter + upAxis);
        }

        private void ReleaseButtonsIfNeeded()
        {
            // Sends one button-up at the last mapped pixel if buttons were down, then clears the
            // flags so it is sent only once.
            if (_pointerWasInside && _buttonsWerePressed)
                SetMouseState(_lastGuestPosition.x, _lastGuestPosition.y, false, false, false);

            _pointerWasInside = false;
            _buttonsWerePressed = false;
        }
    }

    /// <summary>
    /// Keeps the old component type name working as a subclass with no extra behavior.
    /// </summary>
    [Obsolete("Renamed to QemuUIInputProvider.")]
    [DisallowMultipleComponent]
    public class RawImageQemuInputProvider : QemuUIInputProvider
    {
    }
}
