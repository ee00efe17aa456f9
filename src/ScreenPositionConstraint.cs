/*
 * Places a UI element, in edit mode too, at the screen position of a world-space source plus a
 * pixel offset, optionally rounded to whole pixels.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(RectTransform))]
public class ScreenPositionConstraint : MonoBehaviour
{
    public Camera camera;
    public bool isActive;
    public Vector2 offset;
    public Transform source;
    public bool roundToInteger;

    RectTransform _rectTransform;

    void OnEnable()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Falls back to the main camera only when none was assigned.
        if (camera == null)
            camera = Camera.main;
    }

    void LateUpdate()
    {
        if (isActive)
        {
            // Keeps the element's own depth from the camera, so only x and y follow the source.
            float z = camera.WorldToScreenPoint(transform.position).z;
            Vector3 screenPoint = camera.WorldToScreenPoint(source.position);
            screenPoint.z = z;
            screenPoint = screenPoint + new Vector3(offset.x, offset.y, 0);
            if (roundToInteger)
                screenPoint = Vector3Int.RoundToInt(screenPoint);

            // The Vector3 converts to a Vector2, dropping z; anchoredPosition is relative to the
            // anchors, so it matches screen pixels when the anchors sit at the screen's
            // bottom-left.
            _rectTransform.anchoredPosition = screenPoint;
        }
    }
}
