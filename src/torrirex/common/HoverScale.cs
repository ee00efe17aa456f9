/*
 * Each enter or exit kills the running tween and starts a new one from the current scale, so a
 * quick exit mid-grow eases back from wherever the scale had reached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace torrirex.common
{
    // Eases a RectTransform's scale toward a multiple of its base scale while the
    // pointer hovers it. Needs a Graphic with raycast target to detect hover.
    [RequireComponent(typeof(RectTransform))]
    public class HoverScale : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private float hoverScale = 1.1f;
        [SerializeField] private float duration = 0.22f;
        [SerializeField] private Ease enterEase = Ease.OutBack;
        [SerializeField] private Ease exitEase = Ease.OutQuad;
        /// <summary>
        /// True makes the tweens ignore Time.timeScale, so hovering still animates while the game
        /// is paused.
        /// </summary>
        [SerializeField] private bool unscaledTime = true;

        private Vector3 _baseScale;
        private Tween _scaleTween;

        private void Awake()
        {
            // The scale at Awake is the rest value, and hover targets are multiples of it.
            _baseScale = transform.localScale;
        }

        private void OnDisable()
        {
            _scaleTween?.Kill();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TweenTo(_baseScale * hoverScale, enterEase);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TweenTo(_baseScale, exitEase);
        }

        private void TweenTo(Vector3 target, Ease ease)
        {
            _scaleTween?.Kill();
            _scaleTween = transform.DOScale(target, duration)
                .SetEase(ease)
                .SetUpdate(unscaledTime);
        }
    }
}
