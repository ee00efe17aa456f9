// Stand-in for Unity's Canvas (UI root): no Unity engine can run here.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>
    /// A root ScreenSpaceOverlay canvas covers the screen (its units are pixels, scale 1, centre at
    /// the screen centre); a root ScreenSpaceCamera canvas fills its camera's view at planeDistance;
    /// a WorldSpace canvas keeps its own RectTransform. RectTransform does the layout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        /// <summary>True when no parent holds a Canvas.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>The topmost Canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        /// <summary>The camera whose view a root ScreenSpaceCamera canvas fills; null for overlay (or no camera).</summary>
        internal Camera CameraForLayout() => renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null ? worldCamera : null;
    }
}
