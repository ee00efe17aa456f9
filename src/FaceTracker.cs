/*
 * Each frame, places this object where the marker appears in sceneCamera's view, mapping viewport
 * 0..1 to minus to plus half of backgroundPlane's local scale, at local depth -0.05.
 */
using UnityEngine;

public class FaceTracker : MonoBehaviour
{
    public Transform marker;
    public Transform backgroundPlane;
    public Camera sceneCamera;
    
    void Start()
    {
        
    }
    
    void Update()
    {
        var pos = sceneCamera.WorldToViewportPoint(marker.position);
        transform.localPosition = new Vector3((pos.x * 2 - 1) * backgroundPlane.localScale.x * 0.5f,
            (pos.y * 2 - 1) * backgroundPlane.localScale.y * 0.5f,
            -0.05f);
    }
}
