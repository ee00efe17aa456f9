// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, CanvasRenderer, VertexHelper, UIVertex): no Unity engine can run here.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh its Graphic last built (no GPU draws it): the vertex positions and the
    /// triangle indices, for a run to read.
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
    }
}

namespace UnityEngine.UI
{
    /// <summary>Collects the vertex positions and triangles a Graphic's OnPopulateMesh writes (colour and uv are not kept: nothing reads them).</summary>
    public class VertexHelper
    {
        internal readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        internal readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => m_Vertices.Add(new UIVertex { position = position });

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }

    /// <summary>
    /// Base of UI drawables. SetVerticesDirty queues a rebuild: OnPopulateMesh fills a VertexHelper
    /// whose result goes to the CanvasRenderer, once per frame after LateUpdate.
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

        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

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

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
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

        /// <summary>Default mesh: one quad over the rect.</summary>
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
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        /// <summary>The part of the texture shown, in UV (0..1) units.</summary>
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>Legacy UI text: holds its string (no font, so no glyph mesh).</summary>
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
