// Stand-in for Unity's Camera: real projection and screen/viewport/world conversions, the per-frame render callbacks and the URP features' passes (nothing is drawn).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Looks down its local +z. Screen pixels start at the bottom-left of the screen (or of the
    /// target texture); viewport (0,0)-(1,1) spans the camera's own rect; z is the distance along
    /// the view direction.
    /// </summary>
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        static Camera()
        {
            StandIn.Rendering += RenderAll;
            StandIn.Resetting += () => { onPreCull = null; onPreRender = null; onPostRender = null; };
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        /// <summary>Normalized viewport rect on the screen or target texture.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>Width over height of the pixel rect.</summary>
        public float aspect
        {
            get
            {
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>The camera's rect in pixels of its target (clipped to the target).</summary>
        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                int w = TargetWidth, h = TargetHeight;
                return new Rect(x0 * w, y0 * h, Mathf.Max(0f, x1 - x0) * w, Mathf.Max(0f, y1 - y0) * h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main =>
            StandIn.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // ---- conversions ----

        /// <summary>Half the view's height and width at distance z along the view direction.</summary>
        void HalfExtents(float z, out float halfW, out float halfH)
        {
            halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            halfW = halfH * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = l.z, s = orthographic ? 1f : z;
            HalfExtents(1f, out float w, out float h);
            return new Vector3(l.x / (s * w) * 0.5f + 0.5f, l.y / (s * h) * 0.5f + 0.5f, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            HalfExtents(position.z, out float w, out float h);
            var l = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>From the near plane through the viewport point (parallel to the view when orthographic).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // ---- rendering ----

        /// <summary>Each frame: enabled cameras on active objects, lowest depth first.</summary>
        static void RenderAll()
        {
            var cams = StandIn.FindAll(typeof(Camera), false).Cast<Camera>().OrderBy(c => c.depth).ToList();
            foreach (var cam in cams)
            {
                if (!cam.isActiveAndEnabled) continue;
                onPreCull?.Invoke(cam);
                cam.gameObject.SendMessage("OnPreRender", null, SendMessageOptions.DontRequireReceiver);
                onPreRender?.Invoke(cam);
                StandIn.RenderPipeline(cam);
                cam.gameObject.SendMessage("OnPostRender", null, SendMessageOptions.DontRequireReceiver);
                onPostRender?.Invoke(cam);
            }
        }
    }
}
