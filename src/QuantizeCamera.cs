using UnityEngine;

[RequireComponent(typeof(Camera))]
public class QuantizeCamera : MonoBehaviour
{
    private Camera cam;

    private void Start()
    {
        cam = GetComponent<Camera>();
    }

    /// <summary>
    /// LateUpdate, so snapping applies after other movement this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (cam == null) return;

        // 2 * OrthoSize is the height of the screen in world units.
        // Screen.height is the height in pixels.
        // Therefore, worldUnitsPerPixel (at the camera's depth) is 2 * OrthoSize / Screen.height.
        float worldUnitsPerPixel = 2f * cam.orthographicSize / Screen.height;

        Vector3 pos = transform.position;

        // Snap position to the nearest pixel grid
        float x = Mathf.Round(pos.x / worldUnitsPerPixel) * worldUnitsPerPixel;
        float y = Mathf.Round(pos.y / worldUnitsPerPixel) * worldUnitsPerPixel;

        // Depth is left unsnapped.
        transform.position = new Vector3(x, y, pos.z);
    }
}
