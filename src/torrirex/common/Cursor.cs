/*
 * Moves a canvas RectTransform to the pointer every frame. It asks the containing subscene for the
 * mouse position, optionally rounds it to whole pixels, converts it into the parent canvas's local
 * space, optionally clamps it to the canvas rect and writes it as localPosition. Component lookups
 * are cached lazily, so the protected RectTransform property and ApplySpriteLayout work before
 * OnEnable has run.
 */
using UnityEngine;

namespace torrirex.common
{
    public class Cursor : MonoBehaviour
    {
        public bool clampToCanvas = true;
        [Tooltip("When true, skip updating while the pointer is outside every display rect.")]
        public bool requireInsideDisplay;
        public bool snapToPixel;

        private RectTransform _rectTransform;
        private Canvas _canvas;
        private RectTransform _canvasRect;

        protected RectTransform RectTransform
        {
            get
            {
                EnsureInitialized();
                return _rectTransform;
            }
        }

        protected virtual void OnEnable()
        {
            EnsureInitialized();
        }

        /// <summary>
        /// Caches the RectTransform and the nearest parent Canvas on first need; while a canvas is
        /// cached, its rect is read again on every call.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>();
            }

            if (_canvas != null)
            {
                _canvasRect = _canvas.transform as RectTransform;
            }
        }

        protected void ApplySpriteLayout(Sprite sprite, bool applySize = false)
        {
            EnsureInitialized();
            if (sprite == null || _rectTransform == null)
            {
                return;
            }

            var spriteRect = sprite.rect;
            if (applySize)
            {
                _rectTransform.sizeDelta = spriteRect.size;
            }

            // The sprite pivot is in pixels, so it is divided by the sprite rect size: a 64x32
            // sprite with pivot (16, 16) gives pivot (0.25, 0.5).
            _rectTransform.pivot = new Vector2(
                sprite.pivot.x / spriteRect.width,
                sprite.pivot.y / spriteRect.height
            );
        }

        protected virtual void Update()
        {
            EnsureInitialized();
            if (_rectTransform == null)
            {
                Debug.LogError("Cursor requires a RectTransform component for canvas-based positioning", this);
                return;
            }

            if (_canvas == null || _canvasRect == null)
            {
                return;
            }

            var subscene = this.ContainingSubscene();
            // A false result skips the frame and leaves the cursor where it was.
            if (!subscene.TryGetMousePosition(!requireInsideDisplay, out var mousePosition, out _))
            {
                return;
            }

            if (snapToPixel)
            {
                mousePosition = Vector2Int.RoundToInt(mousePosition);
            }

            // Overlay canvases need a null camera for the conversion; other render modes use the
            // canvas camera.
            var camera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, mousePosition, camera, out var localPoint))
            {
                return;
            }

            // Clamping keeps the cursor on the canvas rect when the pointer leaves it.
            if (clampToCanvas)
            {
                Vector2 min = _canvasRect.rect.min;
                Vector2 max = _canvasRect.rect.max;
                localPoint.x = Mathf.Clamp(localPoint.x, min.x, max.x);
                localPoint.y = Mathf.Clamp(localPoint.y, min.y, max.y);
            }

            _rectTransform.localPosition = localPoint;
        }
    }
}
