/*
 * Chooses which of several fixed cameras shows the scene by scoring every active camera that can
 * see the target and switching to the lowest score. Each KeyForCamera pairs a camera with a debug
 * key, a weight and optional boost regions. Switching puts every camera's VideoPlayer into
 * API-only mode, then moves this object to the chosen camera's pose and gives that camera's player
 * render-texture mode. In debug mode the automatic choice is skipped, and pressing a camera's key
 * selects it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;

public class CycleCameras : MonoBehaviour
{
    public Renderer backgroundImage;
    public float currentCameraPreferenceStrength = 1.2f;
    
    // Think of this as viewing distance
    public float optimalDistance = 1f;
    public float avoidCameraEdges = 1f;
    public float avoidZeroDistance = 1f;
    
    [SerializeField]
    public List<KeyForCamera> cameras;
    
    private KeyForCamera currentCamera;
    public bool debug;
    public Camera realCamera;
    public Transform target;
    

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // The first list entry is active until Update picks another.
        SetActiveCamera(cameras[0]);
    }

    // Update is called once per frame
    void Update()
    {
        if (debug) {
            var kb = Keyboard.current;

            foreach (var camera in cameras) {
                var key = kb.FindKeyOnCurrentKeyboardLayout(camera.key);
                if (key.wasPressedThisFrame) {
                    SetActiveCamera(camera);
                }
            }
            return;
        }
        
        // Cameras that are inactive, or that do not have the target inside their viewport and in
        // front of them, are skipped; the lowest loss wins.
        KeyForCamera bestCamera = null;
        var lowestLoss = float.PositiveInfinity;
        foreach (var camera in cameras) {
            if (!camera.camera.gameObject.activeSelf) continue;
            if (!IsPointVisibleByCamera(target.position, camera.camera)) continue;
            
            var loss = ComputeCameraLoss(camera);
            if (loss < lowestLoss) {
                lowestLoss = loss;
                bestCamera = camera;
            }
        }

        // When no camera sees the target, the current one is kept and a warning is logged on each
        // such frame.
        if (bestCamera != currentCamera && bestCamera != null)
        {
            SetActiveCamera(bestCamera);
        }
        if (bestCamera == null)
        {
            Debug.LogWarning("No camera can see target");
        }
    }

    /// <summary>
    /// Lower is better. The loss adds the gap from optimalDistance, avoidZeroDistance divided by
    /// distance, and avoidCameraEdges divided by viewport depth times the smallest gap to a
    /// viewport edge. Example: distance 2, optimal 1, both factors 1, target at viewport (0.5, 0.2)
    /// with depth 2: 1 + 0.5 + 1/(2*0.2) = 4.0.
    /// </summary>
    private float ComputeCameraLoss(KeyForCamera kfc) {
        var d = Vector3.Distance(target.position, kfc.camera.transform.position);
        var loss = Mathf.Abs(d - optimalDistance);
        loss += avoidZeroDistance / d;

        var viewportCoords = kfc.camera.WorldToViewportPoint(target.position);
        var distanceFromSomeViewportEdge = viewportCoords.z * Mathf.Min(
            viewportCoords.x, 
            viewportCoords.y, 
            1 - viewportCoords.x, 
            1 - viewportCoords.y);
        loss += avoidCameraEdges / distanceFromSomeViewportEdge;

        // With the default 1.2, a current loss of 4 becomes about 3.33, so another camera must
        // score clearly lower to take over.
        if (kfc == currentCamera) {
            loss /= currentCameraPreferenceStrength;
        }

        // A higher weight lowers the loss; weight 2 halves it.
        loss /= kfc.weight;

        // ClosestPoint returns the query point itself when it lies inside the collider, so each
        // region containing the target multiplies the loss by its factor; factors below 1 favour
        // this camera.
        foreach (var boostRegion in kfc.boostRegions) {
            var closest = boostRegion.collider.ClosestPoint(target.position);
            if (closest != target.position) continue;
            loss *= boostRegion.factor;
        }
        
        return loss;
    }

    /// <summary>
    /// Every player is reset first so only the chosen camera renders to its texture; a null
    /// argument leaves no current camera and clears the background texture.
    /// </summary>
    private void SetActiveCamera(KeyForCamera kfc) {
        foreach (var camera in cameras) {
            var player = camera.camera.GetComponent<VideoPlayer>();
            player.renderMode = VideoRenderMode.APIOnly;
        }
        
        currentCamera = kfc;

        if (kfc == null)
        {
            backgroundImage.material.mainTexture = null;
            return;
        }

        Debug.Log("Switching to camera " + kfc.camera.name);
        
        var videoPlayer = kfc.camera.gameObject.GetComponent<VideoPlayer>();
        transform.position = kfc.camera.transform.position;
        transform.rotation =  kfc.camera.transform.rotation;
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
    }
    
    /// <summary>
    /// True when the point projects inside the 0..1 viewport square and has positive depth, meaning
    /// it is in front of the camera.
    /// </summary>
    private static bool IsPointVisibleByCamera(Vector3 point, Camera c)
    {
        var viewportPoint = c.WorldToViewportPoint(point);
        var isInXRange = 0 <= viewportPoint.x && viewportPoint.x <= 1;
        var isInYRange = 0 <= viewportPoint.y && viewportPoint.y <= 1;
        var isInZRange = viewportPoint.z > 0;
        return isInXRange && isInYRange && isInZRange;
    }

    [System.Serializable]
    public class BoostRegion {
        public Collider collider;
        public float factor = 1.0f;
    }

    [System.Serializable]
    public class KeyForCamera {
        public string key;
        public Camera camera;
        public Texture2D tex;
        public BoostRegion[] boostRegions;
        public float weight = 1f;
    }
}
