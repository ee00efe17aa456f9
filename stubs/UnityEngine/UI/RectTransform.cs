// Stand-in for Unity's RectTransform and RectTransformUtility (UI layout): no Unity engine can run here.
namespace UnityEngine
{
    /// <summary>
    /// Layout data (anchors, pivot, sizeDelta, anchoredPosition) is the truth; localPosition is
    /// derived from it and the parent's rect. A root screen-space canvas is driven: screen-sized
    /// (or the camera's pixel size) and posed on the screen or in front of its camera.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchoredPosition;
        // The localPositionValue this class last wrote; a different value was written by the core
        // (a Transform replaced by this one) and is adopted as the local position.
        Vector3 m_Synced;

        public Vector2 anchorMin { get => m_AnchorMin; set { Pull(); m_AnchorMin = value; Push(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { Pull(); m_AnchorMax = value; Push(); } }
        public Vector2 pivot { get => m_Pivot; set { Pull(); m_Pivot = value; Push(); } }

        public Vector2 sizeDelta
        {
            get => DrivenCanvas() != null ? PixelSize(DrivenCanvas()) : m_SizeDelta;
            set { Pull(); m_SizeDelta = value; Push(); }
        }

        public Vector2 anchoredPosition
        {
            get { Pull(); return m_AnchoredPosition; }
            set { Pull(); m_AnchoredPosition = value; Push(); }
        }

        public Vector2 offsetMin
        {
            get { Pull(); return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
                Push();
            }
        }

        public Vector2 offsetMax
        {
            get { Pull(); return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
                Push();
            }
        }

        /// <summary>The rect in local space: its pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Canvas driven = DrivenCanvas();
                Vector2 size;
                if (driven != null)
                {
                    size = PixelSize(driven);
                }
                else
                {
                    Vector2 parentSize = parentValue is RectTransform p ? p.rect.size : Vector2.zero;
                    size = Vector2.Scale(parentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Canvas driven = DrivenCanvas();
                if (driven != null)
                {
                    return ToLocalPoint(DrivenWorldPosition(driven));
                }
                Pull();
                Vector2 r = AnchorReference();
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, localPositionValue.z);
            }
            set
            {
                if (DrivenCanvas() != null)
                {
                    return;
                }
                Pull();
                m_AnchoredPosition = (Vector2)value - AnchorReference();
                localPositionValue.z = value.z;
                Push();
            }
        }

        public override Quaternion localRotation
        {
            get
            {
                Canvas driven = DrivenCanvas();
                if (driven == null)
                {
                    return base.localRotation;
                }
                Camera cam = driven.CameraForLayout();
                Quaternion world = cam != null ? cam.transform.rotation : Quaternion.identity;
                return parentValue == null ? world : Quaternion.Inverse(parentValue.rotation) * world;
            }
            set
            {
                if (DrivenCanvas() == null)
                {
                    base.localRotation = value;
                }
            }
        }

        public override Vector3 localScale
        {
            get
            {
                Canvas driven = DrivenCanvas();
                if (driven == null)
                {
                    return base.localScale;
                }
                float s = WorldUnitsPerPixel(driven);
                Vector3 ps = parentValue == null ? Vector3.one : parentValue.lossyScale;
                return new Vector3(Div(s, ps.x), Div(s, ps.y), Div(s, ps.z));
            }
            set
            {
                if (DrivenCanvas() == null)
                {
                    base.localScale = value;
                }
            }
        }

        /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        protected internal override void OnParentChanged()
        {
            // SetParent(p, false) keeps the layout values; SetParent(p, true) already set the
            // position through the localPosition setter against the new parent.
            Pull();
            Push();
        }

        /// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
        Vector2 AnchorReference()
        {
            if (!(parentValue is RectTransform p))
            {
                return Vector2.zero;
            }
            Rect pr = p.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.xMin + pr.width * ax, pr.yMin + pr.height * ay);
        }

        void Pull()
        {
            if (localPositionValue != m_Synced)
            {
                m_AnchoredPosition = (Vector2)localPositionValue - AnchorReference();
                m_Synced = localPositionValue;
            }
        }

        void Push()
        {
            if (gameObject == null)
            {
                return;
            }
            Vector3 p = localPosition;
            localPositionValue = p;
            m_Synced = p;
        }

        /// <summary>The canvas on this object when it is a root screen-space canvas (its layout is driven).</summary>
        Canvas DrivenCanvas()
        {
            if (gameObject == null)
            {
                return null;
            }
            Canvas c = gameObject.GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas ? c : null;
        }

        static Vector2 PixelSize(Canvas c)
        {
            Camera cam = c.CameraForLayout();
            return cam != null ? new Vector2(cam.pixelWidth, cam.pixelHeight) : new Vector2(Screen.width, Screen.height);
        }

        static float WorldUnitsPerPixel(Canvas c)
        {
            Camera cam = c.CameraForLayout();
            if (cam == null)
            {
                return 1f;
            }
            float h = Mathf.Max(1f, cam.pixelHeight);
            return cam.orthographic
                ? 2f * cam.orthographicSize / h
                : 2f * c.planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
        }

        Vector3 DrivenWorldPosition(Canvas c)
        {
            Vector2 px = PixelSize(c);
            Camera cam = c.CameraForLayout();
            if (cam == null)
            {
                // Overlay: canvas units are screen pixels, the pivot sits at its screen point.
                return new Vector3(m_Pivot.x * px.x, m_Pivot.y * px.y, 0f);
            }
            float k = WorldUnitsPerPixel(c);
            Transform ct = cam.transform;
            return ct.position + ct.forward * c.planeDistance
                + ct.right * ((m_Pivot.x - 0.5f) * px.x * k)
                + ct.up * ((m_Pivot.y - 0.5f) * px.y * k);
        }

        Vector3 ToLocalPoint(Vector3 world) => parentValue == null ? world : parentValue.InverseTransformPoint(world);

        static float Div(float a, float b) => b == 0f ? a : a / b;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Where the screen point's ray meets the rect's plane, in world space. A null camera is
        /// screen space (overlay): the ray runs along +z through the pixel.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, dir;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                dir = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                dir = ray.direction;
            }

            Vector3 normal = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-8f)
            {
                return false;
            }
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            // An overlay ray is a line through the pixel; a camera ray only looks forward.
            if (cam != null && t < 0f)
            {
                return false;
            }
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }
}
