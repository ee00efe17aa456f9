/*
 * Provides a static helper that rewrites a RectTransform's anchors to match where it currently
 * sits inside its parent.
 */
using UnityEngine;

namespace torrirex.common
{
    [RequireComponent(typeof(RectTransform))]
    public class ProportionalLayout : MonoBehaviour
    {
        /// <summary>
        /// Shared corner buffer, reused on each call instead of allocating a new one.
        /// </summary>
        private static readonly Vector3[] bakeCorners = new Vector3[4];

        /// <summary>
        /// Converts the rect's current bounds in its parent's space into proportional anchors
        /// on that parent and zeroes its offsets, so the rect follows the parent at any size.
        /// </summary>
        public static void BakeProportionalAnchors(RectTransform rect)
        {
            if (rect.parent is not RectTransform parent)
            {
                return;
            }

            var parentRect = parent.rect;
            // A zero-size parent returns early, since the anchors divide by its width and height.
            if (Mathf.Abs(parentRect.width) < 0.001f || Mathf.Abs(parentRect.height) < 0.001f)
            {
                return;
            }

            rect.GetWorldCorners(bakeCorners);
            float minX = float.PositiveInfinity, maxX = float.NegativeInfinity;
            float minY = float.PositiveInfinity, maxY = float.NegativeInfinity;
            // Corners are taken into parent space and reduced to a min and max, so a rotated or
            // scaled child yields its axis-aligned box.
            for (int i = 0; i < 4; i++)
            {
                var point = parent.InverseTransformPoint(bakeCorners[i]);
                minX = Mathf.Min(minX, point.x);
                maxX = Mathf.Max(maxX, point.x);
                minY = Mathf.Min(minY, point.y);
                maxY = Mathf.Max(maxY, point.y);
            }

            // Anchors are positions as fractions of the parent rect: a parent spanning x -100..100
            // with the child at -50..50 gives anchors 0.25 and 0.75.
            rect.anchorMin = new Vector2((minX - parentRect.xMin) / parentRect.width,
                (minY - parentRect.yMin) / parentRect.height);
            rect.anchorMax = new Vector2((maxX - parentRect.xMin) / parentRect.width,
                (maxY - parentRect.yMin) / parentRect.height);
            // With zero offsets, the edges sit exactly on the anchors.
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
