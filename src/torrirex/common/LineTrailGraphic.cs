/*
 * SetTrail copies the points it is given and marks the vertices dirty, and the UI system then
 * rebuilds the mesh through OnPopulateMesh. Each point gets two vertices offset across the path by
 * half the width, and each pair of neighbouring points is joined by two triangles. Only the x and
 * y of each point are used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace torrirex.common
{
    /// <summary>
    /// Renders a trail as a triangle strip on a CanvasRenderer (UI overlay).
    /// Drive with <see cref="SetTrail"/>.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [DisallowMultipleComponent]
    public sealed class LineTrailGraphic : MaskableGraphic
    {
        private readonly List<Vector3> _points = new(128);
        private float _width = 4f;

        public void SetTrail(IReadOnlyList<Vector3> localPoints, float width, Color tint)
        {
            // Width is floored at 0.01, so the strip never collapses to nothing.
            _width = Mathf.Max(0.01f, width);
            color = tint;

            _points.Clear();
            if (localPoints != null)
            {
                for (int i = 0; i < localPoints.Count; i++)
                {
                    _points.Add(localPoints[i]);
                }
            }

            SetVerticesDirty();
        }

        public void ClearTrail()
        {
            if (_points.Count == 0)
            {
                return;
            }

            _points.Clear();
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // A strip needs at least two points; with fewer, nothing is drawn.
            if (_points.Count < 2 || _width <= 0f)
            {
                return;
            }

            float halfWidth = _width * 0.5f;
            var c = (Color32)color;

            for (int i = 0; i < _points.Count; i++)
            {
                Vector2 prev = _points[Mathf.Max(0, i - 1)];
                Vector2 cur = _points[i];
                Vector2 next = _points[Mathf.Min(_points.Count - 1, i + 1)];

                Vector2 dIn = cur - prev;
                Vector2 dOut = next - cur;
                // Repeated points give zero-length segments, so the other segment's direction
                // stands in, and Vector2.right is used when both are zero.
                if (dIn.sqrMagnitude < 1e-8f)
                {
                    dIn = dOut;
                }

                if (dOut.sqrMagnitude < 1e-8f)
                {
                    dOut = dIn;
                }

                if (dIn.sqrMagnitude < 1e-8f)
                {
                    dIn = Vector2.right;
                }

                // The averaged in and out directions set the normal at a joint. A full reversal
                // sums to zero and falls back to the incoming direction.
                Vector2 miter = (dIn.normalized + dOut.normalized).normalized;
                if (miter.sqrMagnitude < 1e-8f)
                {
                    miter = dIn.normalized;
                }

                Vector2 normal = new(-miter.y, miter.x);
                Vector2 offset = normal * halfWidth;

                vh.AddVert(cur - offset, c, Vector2.zero);
                // UV x is 0 on one edge of the strip and 1 on the other.
                vh.AddVert(cur + offset, c, Vector2.right);
            }

            for (int i = 0; i < _points.Count - 1; i++)
            {
                // Point i owns vertices 2i and 2i+1, so each segment's quad is 2i, 2i+1, 2i+2 and
                // 2i+3. Three points give six vertices and four triangles.
                int b = i * 2;
                vh.AddTriangle(b, b + 1, b + 2);
                vh.AddTriangle(b + 1, b + 3, b + 2);
            }
        }
    }
}
