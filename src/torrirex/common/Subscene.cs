/*
 * Groups a GameObject hierarchy as a subscene tied to one SubsceneCamera, forwarding
 * render-target, solo and mouse queries to that camera and falling back to the plain screen when
 * none is wired. The camera reference is filled lazily from the first SubsceneCamera found under
 * the object, or from a camera that reports itself enabled. Enabling a Subscene or SubsceneCamera
 * queues its scene in a static set, and a hidden runner object flushes that set once in
 * LateUpdate. The flush reorders camera depths so each camera that feeds a display renders before
 * the camera that views it. SubsceneExtensions adds null-tolerant helpers that treat a missing
 * Subscene as the main camera and the screen.
 */
using System;
using System.Collections.Generic;
using TriInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace torrirex.common
{
    /// <summary>
    /// Identifies a subscene hierarchy.
    /// The owner GameObject may contain one SubsceneCamera.
    /// Visual results are produced by ISubsceneDisplay components on this GameObject or descendants.
    /// </summary>
    public class Subscene : MonoBehaviour, ISubsceneView
    {
        /// <summary>
        /// Serialized camera reference. When it is null, EnsureWired tries to fill it from children
        /// before setters and mouse queries use it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_mainCamera")]
        [Tooltip("Default SubsceneCamera for this subscene. Displays that reference this Subscene use this camera. "
                 + "ContainingSubscene mouse APIs also go through it.")]
        private SubsceneCamera _subsceneCamera;

        /// <summary>
        /// Layer index that ApplyLayer writes to every object in the hierarchy. Cameras and lights
        /// get a mask of that single layer, e.g. layer 8 gives 256.
        /// </summary>
        public int layer;

        /// <summary>
        /// Plain accessor. Unlike the Camera setter, assigning here adds no component and does not
        /// sync the render target.
        /// </summary>
        public SubsceneCamera SubsceneCamera
        {
            get => _subsceneCamera;
            set => _subsceneCamera = value;
        }

        /// <summary>
        /// The getter returns null when no SubsceneCamera is wired and does not wire lazily. The
        /// setter goes through SetSubsceneUnityCamera.
        /// </summary>
        public Camera Camera
        {
            get => _subsceneCamera != null ? _subsceneCamera.Camera : null;
            set => SetSubsceneUnityCamera(value);
        }

        /// <summary>
        /// This getter and the getters below do not call EnsureWired, so they report defaults
        /// (false, null, zero size, no displays) until a setter, OnEnable or EnsureReady has wired
        /// a camera. Setters wire first and are dropped when no SubsceneCamera exists in the
        /// hierarchy.
        /// </summary>
        public bool solo
        {
            get => _subsceneCamera != null && _subsceneCamera.solo;
            set
            {
                EnsureWired();
                if (_subsceneCamera != null)
                {
                    _subsceneCamera.solo = value;
                }
            }
        }

        public RenderTexture OutputTexture
        {
            get => _subsceneCamera != null ? _subsceneCamera.OutputTexture : null;
            set
            {
                EnsureWired();
                if (_subsceneCamera != null)
                {
                    _subsceneCamera.OutputTexture = value;
                }
            }
        }

        public Vector2Int AutoRenderTextureSize
        {
            get => _subsceneCamera != null ? _subsceneCamera.AutoRenderTextureSize : default;
            set
            {
                EnsureWired();
                if (_subsceneCamera != null)
                {
                    _subsceneCamera.AutoRenderTextureSize = value;
                }
            }
        }

        public IReadOnlyList<ISubsceneDisplay> Displays => _subsceneCamera != null ? _subsceneCamera.Displays : Array.Empty<ISubsceneDisplay>();

        /// <summary>
        /// With no camera the subscene counts as top level, so mouse queries use the raw screen
        /// position.
        /// </summary>
        public bool IsTopLevel => _subsceneCamera == null || _subsceneCamera.IsTopLevel;

        /// <summary>
        /// Returns the Subscene that contains the given GameObject.
        /// </summary>
        public static Subscene FindContaining(GameObject go)
        {
            // GetComponentInParent starts at go itself, so an object carrying a Subscene is its
            // own containing subscene, and nested subscenes resolve to the nearest one.
            if (go == null) return null;
            return go.GetComponentInParent<Subscene>();
        }

        void OnEnable()
        {
            // Wires before syncing so a lazily found camera gets its target texture. It then
            // queues a depth pass for this scene instead of running one immediately.
            EnsureWired();
            _subsceneCamera?.SyncCameraTarget();
            RequestAssignCameraPriorities(gameObject.scene);
        }

        /// <summary>
        /// Explicit lazy initialization point for callers before using setup-time fields.
        /// </summary>
        public void EnsureReady()
        {
            EnsureWired();
        }

        internal void NotifyCameraEnabled(SubsceneCamera subsceneCamera)
        {
            // Adopts a camera only when none is wired yet and it sits on this object or below it
            // (IsChildOf is true for the transform itself). An explicitly assigned camera is
            // therefore never replaced.
            if (_subsceneCamera == null && subsceneCamera != null && subsceneCamera.transform.IsChildOf(transform))
            {
                _subsceneCamera = subsceneCamera;
            }
        }

        internal void NotifyCameraDisabled(SubsceneCamera subsceneCamera)
        {
        }

        private void EnsureWired()
        {
            if (_subsceneCamera == null)
            {
                TryAutoAssignSubsceneCamera();
            }
        }

        private void TryAutoAssignSubsceneCamera()
        {
            // The search includes inactive children and this object itself, and the first result
            // returned becomes the default.
            var cameras = GetComponentsInChildren<SubsceneCamera>(true);
            if (cameras.Length == 0) return;
            _subsceneCamera = cameras[0];
        }

        private void SetSubsceneUnityCamera(Camera unityCamera)
        {
            // Null only clears the reference; the SubsceneCamera component stays on its
            // GameObject.
            if (unityCamera == null)
            {
                _subsceneCamera = null;
                return;
            }

            // The Unity camera may live outside this hierarchy and gets a SubsceneCamera added if
            // it has none. Its target is then synced so its targetTexture matches its settings at
            // once.
            _subsceneCamera = EnsureSubsceneCamera(unityCamera);
            _subsceneCamera.SyncCameraTarget();
        }

        public static SubsceneCamera EnsureSubsceneCamera(Camera unityCamera)
        {
            if (unityCamera == null) return null;
            if (!unityCamera.TryGetComponent<SubsceneCamera>(out var subsceneCamera))
            {
                subsceneCamera = unityCamera.gameObject.AddComponent<SubsceneCamera>();
            }

            return subsceneCamera;
        }

        public void SyncCameraTarget()
        {
            EnsureWired();
            _subsceneCamera?.SyncCameraTarget();
        }

        public void SyncAllCameraTargets()
        {
            // Syncs every SubsceneCamera below this object, including inactive ones and ones not
            // wired as the default.
            foreach (var cam in GetComponentsInChildren<SubsceneCamera>(true))
            {
                cam.SyncCameraTarget();
            }
        }

        /// <summary>
        /// Scenes waiting for a depth pass. The set turns repeated requests made before a flush
        /// into a single AssignCameraPriorities call per scene.
        /// </summary>
        static readonly HashSet<Scene> PendingPriorityScenes = new HashSet<Scene>();

        /// <summary>
        /// Hidden, unsaved helper object that exists only while requests are pending. The static
        /// instance keeps at most one alive at a time.
        /// </summary>
        sealed class SubscenePriorityFlushRunner : MonoBehaviour
        {
            static SubscenePriorityFlushRunner _instance;

            public static void Request()
            {
                if (_instance != null) return;
                var go = new GameObject(nameof(SubscenePriorityFlushRunner))
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
                _instance = go.AddComponent<SubscenePriorityFlushRunner>();
            }

            /// <summary>
            /// Runs after the frame's updates, so cameras and displays enabled during the frame are
            /// seen. It then clears the instance and destroys itself, so the next request creates a
            /// fresh runner.
            /// </summary>
            void LateUpdate()
            {
                FlushPendingCameraPriorities();
                _instance = null;
                Destroy(gameObject);
            }
        }

        public static void RequestAssignCameraPriorities(Scene scene)
        {
            // Invalid scenes are ignored. HashSet.Add returns false for a scene already queued, so
            // only a new scene can trigger a runner request.
            if (!scene.IsValid() || !PendingPriorityScenes.Add(scene)) return;
            SubscenePriorityFlushRunner.Request();
        }

        private static void FlushPendingCameraPriorities()
        {
            foreach (var scene in PendingPriorityScenes)
            {
                AssignCameraPriorities(scene);
            }

            // Cleared after the loop, so later requests queue the scenes again.
            PendingPriorityScenes.Clear();
        }

        /// <summary>
        /// Assigns Unity camera depths from display-in-view relationships.
        /// Lower depth is evaluated first. Cameras with no scheduling constraint keep their relative depth order and have strictly increasing depths.
        /// A camera that displays in another Scene View camera must be rendered before that camera, even without an actual dependency cycle.
        /// </summary>
        public static void AssignCameraPriorities(Scene scene)
        {
            if (!scene.IsValid()) return;

            // Collects SubsceneCameras in this scene, inactive ones included, skipping any without
            // a Unity camera.
            var cameras = new List<SubsceneCamera>();
            foreach (var cam in UnityEngine.Object.FindObjectsByType<SubsceneCamera>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (cam.gameObject.scene == scene && cam.Camera != null) cameras.Add(cam);
            }

            if (cameras.Count == 0) return;
            // Sorted by their current depth, so cameras with no constraint keep their relative order.
            cameras.Sort((x, y) => x.Camera.depth.CompareTo(y.Camera.depth));

            // The graph nodes are the cameras. An edge producer -> consumer means the producer
            // must render first, and inDegree counts the distinct producers each camera still
            // waits on.
            var cameraSet = new HashSet<SubsceneCamera>(cameras);
            var successors = new Dictionary<SubsceneCamera, HashSet<SubsceneCamera>>();
            var inDegree = new Dictionary<SubsceneCamera, int>();
            // Maps each producer sampled by a camera outside the node set (a plain Camera, or a
            // SubsceneCamera in another scene) to the cameras that view its output.
            var viewSources = new Dictionary<SubsceneCamera, HashSet<Camera>>();
            foreach (var camera in cameras)
            {
                inDegree[camera] = 0;
                successors[camera] = new HashSet<SubsceneCamera>();
            }

            foreach (var display in UnityEngine.Object.FindObjectsByType<SubsceneDisplayBase>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (display.gameObject.scene != scene) continue;

                // A display adds a constraint only when its source camera is a node and a
                // different camera samples it. A display drawn by its own source camera is
                // skipped.
                var producer = display.SourceCamera;
                if (producer == null || producer.Camera == null || !cameraSet.Contains(producer)) continue;

                var samplingCamera = display.GetSamplingCamera();
                if (samplingCamera == null || samplingCamera == producer.Camera) continue;

                // A sampling camera that is itself a node becomes an edge. Anything else is
                // recorded as an external viewer for the depth ceiling below.
                if (samplingCamera.TryGetComponent<SubsceneCamera>(out var consumer) && consumer != producer && cameraSet.Contains(consumer))
                {
                    // MeshRenderer draws in Renderer Pass; built-in RawImage draws in UI Pass.
                    // Keep the same producer -> consumer edge for both display types.
                    AddRenderOrderEdge(producer, consumer, successors, inDegree);
                }
                else
                {
                    if (!viewSources.TryGetValue(producer, out var sources))
                    {
                        sources = new HashSet<Camera>();
                        viewSources[producer] = sources;
                    }
                    sources.Add(samplingCamera);
                }
            }

            // Kahn's topological sort. Cameras with no pending producers are queued in
            // current-depth order, and the FIFO queue keeps that order among unconstrained
            // cameras. Example: depths A=0, B=1, C=2 with edge C -> A queue B and C, then A once C
            // is placed, giving the order B, C, A.
            var order = new List<SubsceneCamera>(cameras.Count);
            var queue = new Queue<SubsceneCamera>();
            foreach (var camera in cameras)
            {
                if (inDegree[camera] == 0) queue.Enqueue(camera);
            }

            while (queue.Count > 0)
            {
                var camera = queue.Dequeue();
                order.Add(camera);

                foreach (var after in successors[camera])
                {
                    // A camera is queued only when its last producer has been placed.
                    if (--inDegree[after] == 0) queue.Enqueue(after);
                }
            }

            // Cameras in or behind a cycle never reach in-degree zero, so a short order means a
            // cycle. Depths are then left as they were.
            if (order.Count != cameras.Count)
            {
                Debug.LogWarning($"[Subscene] Render-order cycle detected in scene \"{scene.name}\": {FormatCycle(cameras, successors)}. Camera priorities were not updated.");
                return;
            }

            // The lowest depth among external viewers sets the ceiling for the whole range, so
            // every node gets a depth below every external viewer.
            float lowestExternalViewDepth = float.PositiveInfinity;
            foreach (var sources in viewSources.Values)
            {
                foreach (var source in sources) lowestExternalViewDepth = Mathf.Min(lowestExternalViewDepth, source.depth);
            }

            // With no external viewers the ceiling is the node count, so depths run from 0 to
            // count - 1.
            if (float.IsPositiveInfinity(lowestExternalViewDepth)) lowestExternalViewDepth = order.Count;

            // Example: three nodes and an external viewer at depth 0 give lowestDepth -3 and
            // depths -3, -2, -1. With no viewers they get 0, 1, 2.
            float lowestDepth = lowestExternalViewDepth - order.Count;
            for (int i = 0; i < order.Count; i++)
            {
                var camera = order[i];
                var depth = lowestDepth + i;
                if (viewSources.TryGetValue(camera, out var sources))
                {
                    // Caps a producer's depth just under each camera that samples it, e.g. -0.001
                    // for a viewer at depth 0.
                    foreach (var source in sources) depth = Mathf.Min(depth, source.depth - 0.001f);
                }

                camera.Camera.depth = depth;
            }
        }

        private static void AddRenderOrderEdge(
            SubsceneCamera before,
            SubsceneCamera after,
            IDictionary<SubsceneCamera, HashSet<SubsceneCamera>> successors,
            IDictionary<SubsceneCamera, int> inDegree)
        {
            // Duplicate edges, from several displays linking the same two cameras, are counted
            // once, which keeps inDegree in step with the successor set.
            if (!successors[before].Add(after)) return;
            inDegree[after]++;
        }

        private static string FormatCycle(
            IReadOnlyList<SubsceneCamera> cameras,
            IReadOnlyDictionary<SubsceneCamera, HashSet<SubsceneCamera>> successors)
        {
            // Depth-first search that finds one cycle to name in the warning. remaining holds
            // unvisited cameras, and stack and onStack hold the current path.
            var remaining = new HashSet<SubsceneCamera>(cameras);
            var stack = new List<SubsceneCamera>();
            var onStack = new HashSet<SubsceneCamera>();
            string cycle = null;

            bool Dfs(SubsceneCamera camera)
            {
                remaining.Remove(camera);
                stack.Add(camera);
                onStack.Add(camera);

                foreach (var after in successors[camera])
                {
                    if (onStack.Contains(after))
                    {
                        // Reaching a camera already on the path closes a cycle. The path from that
                        // camera onward is printed and the first camera repeated, e.g. "A -> B ->
                        // C -> A".
                        var start = stack.IndexOf(after);
                        var sb = new System.Text.StringBuilder();
                        for (int i = start; i < stack.Count; i++)
                        {
                            if (sb.Length > 0) sb.Append(" -> ");
                            sb.Append(stack[i].name);
                        }
                        sb.Append(" -> ").Append(after.name);
                        cycle = sb.ToString();
                        return true;
                    }

                    // Cameras finished in an earlier branch are not re-entered, because a cycle
                    // reachable through them would already have been found.
                    if (remaining.Contains(after) && Dfs(after)) return true;
                }

                onStack.Remove(camera);
                stack.RemoveAt(stack.Count - 1);
                return false;
            }

            foreach (var camera in cameras)
            {
                if (!remaining.Contains(camera)) continue;
                // Each root starts with a fresh path.
                stack.Clear(); onStack.Clear();
                if (Dfs(camera)) return cycle;
            }

            // Lists all node names if no cycle is found.
            var fallback = new System.Text.StringBuilder();
            foreach (var camera in cameras)
            {
                if (fallback.Length > 0) fallback.Append(", ");
                fallback.Append(camera.name);
            }
            return fallback.ToString();
        }

        /// <summary>
        /// Mouse position from the legacy Input class, in screen pixels with the origin at the
        /// bottom-left.
        /// </summary>
        public static Vector2 ScreenMousePosition => UnityEngine.Input.mousePosition;

        internal bool _TryGetMousePosition(out Vector2 mousePosition)
        {
            return _TryGetMousePosition(false, out mousePosition, out _);
        }

        internal bool _TryGetMousePosition(bool allowOutside, out Vector2 mousePosition, out bool isInside)
        {
            // Wires lazily first. With no camera the subscene is the screen, so the raw position
            // is always reported as inside.
            EnsureWired();
            if (_subsceneCamera != null)
            {
                return _subsceneCamera.TryGetMousePosition(allowOutside, out mousePosition, out isInside);
            }

            mousePosition = ScreenMousePosition;
            isInside = true;
            return true;
        }

        bool ISubsceneView.TryGetMousePosition(out Vector2 mousePosition)
        {
            return _TryGetMousePosition(out mousePosition);
        }

        bool ISubsceneView.TryGetMousePosition(bool allowOutside, out Vector2 mousePosition, out bool isInside)
        {
            return _TryGetMousePosition(allowOutside, out mousePosition, out isInside);
        }

        /// <summary>
        /// Converts a raw pixel-space value using the camera's physical pixel rect:
        /// (0,0) is the lower-left corner, values increase right and upward, and
        /// (1,1) is the upper-right corner.
        /// </summary>
        public static Vector2 MousePositionToNormalized(Camera cam, Vector2 mousePosition)
        {
            // A null camera gives (0,0) rather than throwing.
            if (cam == null) return Vector2.zero;

            var pixelRect = cam.pixelRect;
            // Clamping to 1e-6 avoids dividing by zero for an empty rect. Example: a rect at (100,
            // 50) sized 200x100 with the mouse at (200, 100) gives (0.5, 0.5). Positions outside
            // the rect give values below 0 or above 1.
            float width = Mathf.Max(1e-6f, pixelRect.width);
            float height = Mathf.Max(1e-6f, pixelRect.height);

            return new Vector2(
                (mousePosition.x - pixelRect.xMin) / width,
                (mousePosition.y - pixelRect.yMin) / height);
        }

        public void ApplyLayer()
        {
            // Every transform visited by ApplyDFS gets the layer, and each light is restricted to
            // lighting only that layer.
            transform.ApplyDFS(t =>
            {
                t.gameObject.layer = layer;
                if (t.TryGetComponent<Light>(out var light))
                {
                    light.cullingMask = 1 << layer;
                }
                return false;
            });

            // Each camera, inactive ones included, is set to render only the subscene layer.
            foreach (var cam in GetComponentsInChildren<SubsceneCamera>(true))
            {
                if (cam.Camera == null) continue;
                cam.Camera.cullingMask = 1 << layer;
                ApplyUrpVolumeLayerMask(cam.Camera, layer);
            }
        }

        private static void ApplyUrpVolumeLayerMask(Camera cam, int layer)
        {
            // URP's camera data is resolved by reflection, so this compiles without URP. If the
            // type, the component or the property is missing, nothing is set.
            var urpDataType = Type.GetType("UnityEngine.Rendering.Universal.UniversalAdditionalCameraData, Unity.RenderPipelines.Universal.Runtime");
            if (urpDataType == null) return;

            var urpData = cam.GetComponent(urpDataType);
            if (urpData == null) return;

            var prop = urpDataType.GetProperty("volumeLayerMask");
            prop?.SetValue(urpData, (LayerMask)(1 << layer));
        }
    }

    /// <summary>
    /// General Subscene API helpers.
    /// </summary>
    public static class SubsceneExtensions
    {
        /// <summary>
        /// From any component or GameObject, get the Subscene that contains it.
        /// </summary>
        public static Subscene ContainingSubscene(this Component c)
        {
            if (c == null) return null;
            return Subscene.FindContaining(c.gameObject);
        }

        public static Camera GetCamera(this Subscene s)
        {
            // A null subscene stands for the main view, so Camera.main is used, and that may
            // itself be null.
            if (s == null) return Camera.main;
            return s.Camera;
        }

        public static Camera GetCamera(this Component c)
        {
            // Objects outside any subscene, and a null component, resolve to Camera.main.
            var subscene = c.ContainingSubscene();
            return GetCamera(subscene);
        }

        // --- Subscene helpers ---

        public static void ScreenPointToRay(this Subscene s, Vector2 screenPosition, out Ray ray)
        {
            var cam = s.GetCamera();
            // Throws rather than returning a default ray when neither the subscene nor Camera.main
            // provides a camera.
            if (cam == null) throw new Exception("Camera is null");
            ray = cam.ScreenPointToRay(screenPosition);
        }

        public static Vector2 WorldToScreenPoint(this Subscene s, Vector3 worldPosition)
        {
            var cam = s.GetCamera();
            if (cam == null) throw new Exception("Camera is null");
            return cam.WorldToScreenPoint(worldPosition);
        }

        /// <summary>
        /// Null counts as top level, matching the screen fallback.
        /// </summary>
        public static bool IsTopLevel(this Subscene s) => s == null || s.IsTopLevel;

        public static bool TryGetMousePosition(this Subscene s, out Vector2 mousePosition)
        {
            return TryGetMousePosition(s, false, out mousePosition, out _);
        }

        public static bool TryGetMousePosition(this Subscene s, bool allowOutside, out Vector2 mousePosition, out bool isInside)
        {
            if (s == null)
            {
                // Without a subscene the raw screen position is reported as inside, with no rect
                // check.
                mousePosition = Subscene.ScreenMousePosition;
                isInside = true;
                return true;
            }

            return s._TryGetMousePosition(allowOutside, out mousePosition, out isInside);
        }

        public static bool TryGetMousePositionNormalized(this Subscene s, bool allowOutside, out Vector2 normalizedPosition, out bool isInside)
        {
            // Outputs start at zero and outside, so every false return leaves them defined.
            normalizedPosition = default;
            isInside = false;

            var cam = s.GetCamera();
            // A camera is required even when a mouse position is available, because normalization
            // uses its pixel rect.
            if (cam == null) return false;

            if (!TryGetMousePosition(s, allowOutside, out var mousePosition, out isInside)) return false;

            if (s == null)
            {
                // GetCamera() may return Camera.main even when no real Subscene exists.
                isInside = cam.pixelRect.Contains(mousePosition);
            }

            // Normalized against cam's pixel rect, so the same 0-to-1 mapping applies to screen
            // and subscene positions.
            normalizedPosition = Subscene.MousePositionToNormalized(cam, mousePosition);
            return true;
        }
    }

}
