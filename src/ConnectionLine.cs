/*
 * Draws a straight line of fixed width between two transforms, refreshed every frame in both edit
 * mode and play mode.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(LineRenderer))]
public class ConnectionLine : MonoBehaviour {
    public Transform start;
    public Transform   end;
    public float      width = 0.1f;

    private LineRenderer lineRenderer;

    void OnEnable() {
        // Caches the LineRenderer that RequireComponent guarantees is present.
        lineRenderer = GetComponent<LineRenderer>();
    }

    void Update() {
        lineRenderer.SetPositions(new Vector3[] { start.position, end.position });
        lineRenderer.positionCount = 2;
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
    }
}
