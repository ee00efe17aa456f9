// Stand-in for Unity's EventSystems (EventSystem, pointer events, raycasters, handler interfaces): no Unity engine can run here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData
    {
        /// <summary>
        /// The event system passed in is not kept here, unlike Unity, whose event data holds it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
    }

    /// <summary>A raycaster registers with the event systems while enabled.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;

        protected override void OnEnable()
        {
            base.OnEnable();
            EventSystem.AddRaycaster(this);
        }

        protected override void OnDisable()
        {
            EventSystem.RemoveRaycaster(this);
            base.OnDisable();
        }
    }

    /// <summary>
    /// Each frame (in its Update, for the current system) builds the mouse's PointerEventData from
    /// Input, raycasts through every enabled raycaster, sorts the hits topmost first, and sends
    /// pointer enter/exit/down/up to the handlers of the top hit (or its nearest parent that has
    /// one). A press elsewhere than on the selected object clears the selection.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        static EventSystem()
        {
            StandIn.Resetting += () =>
            {
                s_Systems.Clear();
                s_Raycasters.Clear();
            };
        }

        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        GameObject m_CurrentSelected;
        PointerEventData m_Pointer;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        /// <summary>
        /// Only the field changes here: no deselect or select event is sent, unlike Unity's
        /// SetSelectedGameObject.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;

        internal static void AddRaycaster(BaseRaycaster r)
        {
            if (!s_Raycasters.Contains(r))
            {
                s_Raycasters.Add(r);
            }
        }

        internal static void RemoveRaycaster(BaseRaycaster r) => s_Raycasters.Remove(r);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this))
            {
                s_Systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Every enabled raycaster's hits, sorted topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in s_Raycasters.ToArray())
            {
                if (r != null && r.isActiveAndEnabled)
                {
                    r.Raycast(eventData, raycastResults);
                }
            }
            List<RaycastResult> sorted = raycastResults.OrderBy(x => x, Comparer<RaycastResult>.Create(Compare)).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module)
            {
                Camera ca = a.module != null ? a.module.eventCamera : null;
                Camera cb = b.module != null ? b.module.eventCamera : null;
                if (ca != null && cb != null && ca.depth != cb.depth)
                {
                    return cb.depth.CompareTo(ca.depth);
                }
                // Unlike Unity's comparer, no renderOrderPriority step follows the
                // sortOrderPriority step.
                int pa = a.module != null ? a.module.sortOrderPriority : int.MinValue;
                int pb = b.module != null ? b.module.sortOrderPriority : int.MinValue;
                if (pa != pb)
                {
                    return pb.CompareTo(pa);
                }
            }
            // Sorting layers are compared by their stored ids here, not by layer order as in
            // Unity, and no sortingOrder step follows.
            if (a.sortingLayer != b.sortingLayer)
            {
                return b.sortingLayer.CompareTo(a.sortingLayer);
            }
            if (a.depth != b.depth && a.module == b.module)
            {
                return b.depth.CompareTo(a.depth);
            }
            if (a.distance != b.distance)
            {
                return a.distance.CompareTo(b.distance);
            }
            return a.index.CompareTo(b.index);
        }

        void Update()
        {
            if (current != this)
            {
                return;
            }

            PointerEventData e = m_Pointer ??= new PointerEventData(this);
            e.position = Input.mousePosition;

            var results = new List<RaycastResult>();
            RaycastAll(e, results);
            GameObject over = results.FirstOrDefault(r => r.gameObject != null).gameObject;

            // Only the left button is read here; Unity's standalone input module also handles the
            // right and middle buttons and touches.
            if (Input.GetMouseButtonDown(0))
            {
                Press(e, over);
            }
            if (Input.GetMouseButtonUp(0))
            {
                Release(e);
            }
            EnterExit(e, over);
        }

        void Press(PointerEventData e, GameObject over)
        {
            // A press on the selected object or one of its children keeps the selection here;
            // Unity clears it unless the pressed object's select handler is the selected object.
            if (m_CurrentSelected != null && (over == null || !over.transform.IsChildOf(m_CurrentSelected.transform)))
            {
                SetSelectedGameObject(null);
            }

            e.pointerPress = ExecuteHierarchy<IPointerDownHandler>(over, e, (h, d) => h.OnPointerDown(d));
        }

        static void Release(PointerEventData e)
        {
            // No click, drag or drop event follows the release here, unlike Unity.
            Execute<IPointerUpHandler>(e.pointerPress, e, (h, d) => h.OnPointerUp(d));
            e.pointerPress = null;
        }

        /// <summary>Exit to the old target and its parents, enter to the new one and its parents, below their common parent.</summary>
        static void EnterExit(PointerEventData e, GameObject target)
        {
            if (target == null || e.pointerEnter == null)
            {
                foreach (GameObject h in e.hovered.ToArray())
                {
                    Execute<IPointerExitHandler>(h, e, (x, d) => x.OnPointerExit(d));
                }
                e.hovered.Clear();
                if (target == null)
                {
                    e.pointerEnter = null;
                    return;
                }
            }
            if (e.pointerEnter == target)
            {
                return;
            }

            Transform common = null;
            if (e.pointerEnter != null)
            {
                for (Transform t = target.transform; t != null && common == null; t = t.parent)
                {
                    if (e.pointerEnter.transform.IsChildOf(t))
                    {
                        common = t;
                    }
                }
                for (Transform t = e.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    Execute<IPointerExitHandler>(t.gameObject, e, (x, d) => x.OnPointerExit(d));
                    e.hovered.Remove(t.gameObject);
                }
            }

            e.pointerEnter = target;
            for (Transform t = target.transform; t != null && t != common; t = t.parent)
            {
                Execute<IPointerEnterHandler>(t.gameObject, e, (x, d) => x.OnPointerEnter(d));
                if (!e.hovered.Contains(t.gameObject))
                {
                    e.hovered.Add(t.gameObject);
                }
            }
        }

        static bool CanHandle<T>(GameObject go) where T : IEventSystemHandler
        {
            return go != null && go.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }

        static void Execute<T>(GameObject go, PointerEventData e, Action<T, PointerEventData> send) where T : IEventSystemHandler
        {
            if (go == null)
            {
                return;
            }
            foreach (T h in go.GetComponents<T>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled)
                {
                    continue;
                }
                try
                {
                    send(h, e);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (CanHandle<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, PointerEventData e, Action<T, PointerEventData> send) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(go);
            Execute(handler, e, send);
            return handler;
        }
    }
}
