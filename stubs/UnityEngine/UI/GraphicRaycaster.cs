// Stand-in for Unity's GraphicRaycaster (UI hit testing): no Unity engine can run here.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Hits every enabled graphic of its canvas with raycastTarget whose rect holds the pointer,
    /// topmost (last drawn) first.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas => GetComponent<Canvas>();

        /// <summary>Null for an overlay canvas (or a ScreenSpaceCamera canvas without a camera).</summary>
        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay
                    || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? 0 : int.MinValue;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null)
            {
                return;
            }

            Camera cam = eventCamera;
            var graphics = new List<Graphic>();
            Collect(c.transform, c, graphics);

            var hits = new List<RaycastResult>();
            for (int depth = 0; depth < graphics.Count; depth++)
            {
                Graphic g = graphics[depth];
                RectTransform rt = g.rectTransform;
                if (!g.raycastTarget || rt == null
                    || !RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, cam, out Vector3 world)
                    || !rt.rect.Contains((Vector2)rt.InverseTransformPoint(world)))
                {
                    continue;
                }
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = cam != null ? Vector3.Distance(cam.transform.position, world) : 0f,
                    depth = depth,
                });
            }

            // Later drawn graphics are on top.
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (RaycastResult hit in hits)
            {
                RaycastResult r = hit;
                r.index = resultAppendList.Count;
                resultAppendList.Add(r);
            }
        }

        /// <summary>The canvas's active, enabled graphics in draw order (depth first), not those under a nested canvas.</summary>
        static void Collect(Transform t, Canvas canvas, List<Graphic> into)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            Canvas own = t.GetComponent<Canvas>();
            if (own != null && own != canvas)
            {
                return;
            }
            foreach (Graphic g in t.GetComponents<Graphic>())
            {
                if (g.isActiveAndEnabled)
                {
                    into.Add(g);
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), canvas, into);
            }
        }
    }
}
