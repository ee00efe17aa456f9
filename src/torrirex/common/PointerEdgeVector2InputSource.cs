using System;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>How the pointer in the edge margin turns into a direction.</summary>
    public enum PointerEdgeDirection
    {
        /// <summary>Each axis on its own: the left / right band gives x, the bottom / top band gives y.</summary>
        PerAxis,

        /// <summary>Anywhere in the band, the direction from the view's centre to the pointer.</summary>
        FromCenter,
    }

    /// <summary>What the edge margin is measured in.</summary>
    public enum PointerEdgeMarginUnit
    {
        /// <summary>A fraction of the view's width (left / right) and height (bottom / top).</summary>
        ViewportFraction,

        /// <summary>Pixels of the view.</summary>
        Pixels,
    }

    /// <summary>
    /// The pointer inside a band along the view's edges pushes toward that edge. The pointer and
    /// the view are those of the owner's containing subscene (the screen at top level).
    /// </summary>
    [Serializable]
    public sealed class PointerEdgeVector2InputSource : Vector2InputSource
    {
        [SerializeField]
        private PointerEdgeDirection direction;

        [SerializeField]
        private PointerEdgeMarginUnit marginUnit;

        [SerializeField]
        [Min(0f)]
        private float margin;

        [SerializeField]
        [Tooltip("On: the push grows from 0 at the band's inner side to 1 at the edge. Off: anywhere in the band pushes fully.")]
        private bool scaleByDepth;

        [SerializeField]
        [Tooltip("On: a pointer outside the view pushes nothing. Off: it pushes fully toward the edges it is past.")]
        private bool requirePointerInside;

        [SerializeField]
        [Tooltip("Multiplies each axis of the result, e.g. (1, 0) for horizontal only.")]
        private Vector2 scale = Vector2.one;

        public PointerEdgeVector2InputSource(
            PointerEdgeDirection direction,
            PointerEdgeMarginUnit marginUnit,
            float margin,
            bool scaleByDepth,
            bool requirePointerInside,
            Vector2 scale)
        {
            this.direction = direction;
            this.marginUnit = marginUnit;
            this.margin = margin;
            this.scaleByDepth = scaleByDepth;
            this.requirePointerInside = requirePointerInside;
            this.scale = scale;
        }

        public override Vector2 Read(MonoBehaviour owner)
        {
            if (!TryGetPointer(owner, out var pointer, out var view)) return Vector2.zero;
            if (requirePointerInside && !view.Contains(pointer)) return Vector2.zero;

            float marginX = marginUnit == PointerEdgeMarginUnit.Pixels ? margin : margin * view.width;
            float marginY = marginUnit == PointerEdgeMarginUnit.Pixels ? margin : margin * view.height;
            float left = Push(pointer.x - view.xMin, marginX);
            float right = Push(view.xMax - pointer.x, marginX);
            float bottom = Push(pointer.y - view.yMin, marginY);
            float top = Push(view.yMax - pointer.y, marginY);

            Vector2 value;
            if (direction == PointerEdgeDirection.PerAxis)
            {
                value = new Vector2(right - left, top - bottom);
            }
            else
            {
                float strength = Mathf.Max(Mathf.Max(left, right), Mathf.Max(bottom, top));
                value = strength > 0f ? (pointer - view.center).normalized * strength : Vector2.zero;
            }

            return Vector2.Scale(value, scale);
        }

        /// <summary>
        /// 0 outside the band; inside it 1, or with scaleByDepth how far in (0 at the inner side,
        /// 1 at the edge and beyond).
        /// </summary>
        float Push(float distanceFromEdge, float bandWidth)
        {
            if (bandWidth <= 0f || distanceFromEdge >= bandWidth) return 0f;
            return scaleByDepth ? Mathf.Clamp01(1f - distanceFromEdge / bandWidth) : 1f;
        }

        /// <summary>
        /// The pointer and the view it moves in: the screen at top level, else the subscene
        /// camera's pixel rect with the pointer mapped through its displays.
        /// </summary>
        bool TryGetPointer(MonoBehaviour owner, out Vector2 pointer, out Rect view)
        {
            view = default;
            var subscene = owner.ContainingSubscene();
            if (!subscene.TryGetMousePosition(!requirePointerInside, out pointer, out _)) return false;

            if (subscene.IsTopLevel())
            {
                view = new Rect(0f, 0f, Screen.width, Screen.height);
                return true;
            }

            var camera = subscene.GetCamera();
            if (camera == null) return false;
            view = camera.pixelRect;
            return true;
        }
    }
}
