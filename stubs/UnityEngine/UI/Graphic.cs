// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, CanvasRenderer, VertexHelper, UIVertex): no Unity engine can run here.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh its Graphic last built (no GPU draws it): the vertices and the triangle
    /// indices, for a run to read.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public IReadOnlyList<UIVertex> vertices => m_Vertices;
        public IReadOnlyList<int> indices => m_Indices;
        public int vertexCount => m_Vertices.Count;

        internal void SetMesh(VertexHelper vh)
        {
            m_Vertices.Clear();
            m_Indices.Clear();
            if (vh != null)
            {
                m_Vertices.AddRange(vh.m_Vertices);
                m_Indices.AddRange(vh.m_Indices);
            }
        }

        public void Clear() => SetMesh(null);
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Collects the vertices and triangles a Graphic's OnPopulateMesh writes.</summary>
    public class VertexHelper
    {
        internal readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        internal readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            AddVert(new UIVertex { position = position, normal = Vector3.back, color = color, uv0 = new Vector4(uv0.x, uv0.y, 0f, 0f) });
        }

        public void AddVert(UIVertex v) => m_Vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }

    /// <summary>
    /// Base of UI drawables. SetVerticesDirty queues a rebuild: OnPopulateMesh fills a VertexHelper
    /// whose result goes to the CanvasRenderer, once per frame after LateUpdate, or at once through
    /// Canvas.ForceUpdateCanvases.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();

        static Graphic()
        {
            StandIn.AfterLateUpdate += RebuildDirty;
            StandIn.Resetting += s_Dirty.Clear;
        }

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        /// <summary>The nearest Canvas in this object or its parents.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public virtual void SetVerticesDirty() => s_Dirty.Add(this);

        public virtual void SetMaterialDirty() { }

        public virtual void SetAllDirty()
        {
            SetMaterialDirty();
            SetVerticesDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            CanvasRenderer cr = canvasRenderer;
            if (cr != null)
            {
                cr.Clear();
            }
        }

        /// <summary>Default mesh: one quad over the rect, in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        void Rebuild()
        {
            CanvasRenderer cr = canvasRenderer;
            if (cr == null || rectTransform == null)
            {
                return;
            }
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            cr.SetMesh(vh);
        }

        internal static void RebuildDirty()
        {
            if (s_Dirty.Count == 0)
            {
                return;
            }
            var dirty = new List<Graphic>(s_Dirty);
            s_Dirty.Clear();
            foreach (Graphic g in dirty)
            {
                if (g != null && g.isActiveAndEnabled)
                {
                    g.Rebuild();
                }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetAllDirty();
            }
        }

        /// <summary>The part of the texture shown, in UV (0..1) units.</summary>
        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            Rect uv = m_UVRect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.xMin, uv.yMin));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.xMin, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.xMax, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.xMax, uv.yMin));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    /// <summary>Legacy UI text: holds its string (no font, so no glyph mesh).</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value ?? "";
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
