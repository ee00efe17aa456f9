/*
 * Calls InvokeIfAllowed on every frame that the target lies outside the camera's view.
 */
using UnityEngine;

public class InvokeOffscreen : Invoker
{
    public Transform target;
    public Camera camera;
    
    void Update()
    {
        if (!IsPointVisibleByCamera(target.position, camera))
        {
            InvokeIfAllowed();
        }
    }
    
    /// <summary>
    /// Visible means inside the 0..1 viewport square on both axes with positive depth, so a point
    /// behind the camera counts as offscreen.
    /// </summary>
    private static bool IsPointVisibleByCamera(Vector3 point, Camera c)
    {
        var viewportPoint = c.WorldToViewportPoint(point);
        var isInXRange = 0 <= viewportPoint.x && viewportPoint.x <= 1;
        var isInYRange = 0 <= viewportPoint.y && viewportPoint.y <= 1;
        var isInZRange = viewportPoint.z > 0;
        return isInXRange && isInYRange && isInZRange;
    }
}
