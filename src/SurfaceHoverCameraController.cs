/*
 * Keeps the camera hovering a set distance above a mesh collider's surface, looking down the
 * surface normal, and walks that hover point across the surface from 2D input. Tracking starts
 * where the camera's forward ray hits the surface. The hit point and normal are stored in the
 * surface's local space, so the anchor moves with the collider. Each LateUpdate turns input into a
 * tangent-plane direction, steps along the surface with short downward probes, stores the new
 * frame, then smooths the camera toward it. transportedUp carries a tangent up vector from step to
 * step so the view's roll follows the surface without snapping.
 */
using torrirex.common;
using UnityEngine;
using UnityEngine.Serialization;

[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class SurfaceHoverCameraController : MonoBehaviour
{
    [Header("Hover")]
    [FormerlySerializedAs("hoverDistance1")]
    [SerializeField]
    private float hoverDistance = 1f;

    [Tooltip("Maximum distance used to acquire the surface from the camera.")]
    [SerializeField]
    [Min(0.01f)]
    private float initialRayDistance = 1000f;

    [Tooltip("How far above a proposed point the controller starts its surface probe.")]
    [SerializeField]
    [Min(0.001f)]
    private float probeHeight = 0.5f;

    [Tooltip("How far the surface probe can travel.")]
    [SerializeField]
    [Min(0.01f)]
    private float probeDistance = 2f;

    [Header("Movement")]
    [SerializeField]
    [Min(0f)]
    private float unitsPerSecond = 1f;

    [SerializeReference]
    private Vector2InputSource input = new CompositeVector2InputSource(
        new PointerEdgeVector2InputSource(
            PointerEdgeDirection.PerAxis,
            PointerEdgeMarginUnit.ViewportFraction,
            0.15f,
            true,
            true,
            Vector2.one),
        new KeyboardVector2InputSource(true, true));

    [SerializeField]
    private MeshCollider surface;

    [SerializeField]
    private bool invertHorizontal;

    [SerializeField]
    private bool invertVertical;

    [Header("Smoothing")]
    [SerializeField]
    [Min(0f)]
    private float positionSmoothTime = 0.12f;

    [SerializeField]
    [Min(0f)]
    private float rotationSharpness = 12f;

    [Header("Recovery")]
    [Tooltip(
        "Subdivides large movement steps so probes can follow curved surfaces.")]
    [SerializeField]
    [Min(0.001f)]
    private float maximumProbeStep = 0.1f;

    [Tooltip(
        "Try progressively shorter steps when the full surface step misses.")]
    [SerializeField]
    [Range(0, 8)]
    private int recoveryAttempts = 4;

    /// <summary>
    /// Anchor point and normal in the collider's local space, rewritten by StoreSurfaceFrame.
    /// </summary>
    private Vector3 localSurfacePoint;
    private Vector3 localSurfaceNormal;
    /// <summary>
    /// SmoothDamp's velocity state; cleared when tracking restarts so old motion is not carried
    /// over.
    /// </summary>
    private Vector3 smoothedPositionVelocity;
    /// <summary>
    /// Unit up vector kept tangent to the surface, re-projected onto each new normal so roll
    /// changes gradually.
    /// </summary>
    private Vector3 transportedUp;
    private bool initialized;

    public MeshCollider Surface => surface;

    public bool IsTracking => initialized;

    private void OnEnable()
    {
        InitializeTracking();
    }

    private void LateUpdate()
    {
        // A disabled or inactive surface drops tracking; it is reacquired from the camera's view
        // once the surface returns.
        if (Surface == null ||
            !Surface.enabled ||
            !Surface.gameObject.activeInHierarchy)
        {
            initialized = false;
            return;
        }

        if (!initialized && !InitializeTracking())
        {
            return;
        }

        // The local anchor is converted back to world space, so a surface that moved or rotated
        // since the last frame carries the camera with it.
        var currentPoint = Surface.transform.TransformPoint(localSurfacePoint);
        var currentNormal = Surface.transform
            .TransformDirection(localSurfaceNormal)
            .normalized;

        var movement = ReadMovementInput();
        if (invertHorizontal)
        {
            movement.x = -movement.x;
        }

        if (invertVertical)
        {
            movement.y = -movement.y;
        }

        // Input magnitude is capped at 1, so diagonal input is no faster than one axis:
        // unitsPerSecond 1 at 60 fps with input (1,1) gives about 0.0167 units.
        var distance = unitsPerSecond *
            Time.deltaTime *
            Mathf.Min(1f, movement.magnitude);

        if (distance > 0f)
        {
            // The movement frame is the camera's right projected into the tangent plane plus the
            // tangent perpendicular to it; input x and y combine in that frame.
            var cameraX = StableTangent(transform.right, currentNormal);
            var cameraY = Vector3.Cross(cameraX, currentNormal).normalized;
            var direction = cameraX * movement.x + cameraY * movement.y;

            if (direction.sqrMagnitude > 0.00000001f)
            {
                FollowSurface(
                    currentPoint,
                    currentNormal,
                    direction.normalized,
                    distance,
                    out currentPoint,
                    out currentNormal);
            }
        }

        // Stores the reached point so the next frame starts from it.
        StoreSurfaceFrame(currentPoint, currentNormal);
        UpdateCamera(currentPoint, currentNormal);
    }

    [ContextMenu("Initialize Tracking From Camera View")]
    public bool InitializeTracking()
    {
        // State is cleared first, so any failure below leaves tracking off and LateUpdate retries
        // on each frame.
        initialized = false;
        smoothedPositionVelocity = Vector3.zero;

        if (Surface == null || !Surface.enabled)
        {
            return false;
        }

        var ray = new Ray(transform.position, transform.forward);
        if (!Surface.Raycast(
            ray,
            out var hit,
            initialRayDistance))
        {
            return false;
        }

        StoreSurfaceFrame(hit.point, hit.normal);
        // Seeds the up vector from the camera's own up, so the view keeps its roll when tracking
        // begins.
        transportedUp = StableTangent(transform.up, hit.normal);
        initialized = true;
        return true;
    }

    public void SetSurface(MeshCollider newSurface)
    {
        surface = newSurface;
        InitializeTracking();
    }

    /// <summary>
    /// Walks distance along the surface in equal sub-steps no longer than maximumProbeStep,
    /// re-projecting the direction onto each new tangent plane so it bends with curvature. Example:
    /// distance 0.25 with a 0.1 maximum gives 3 steps of about 0.083. A failed step stops the walk
    /// at the last point reached; the result says whether any step succeeded.
    /// </summary>
    private bool FollowSurface(
        Vector3 startPoint,
        Vector3 startNormal,
        Vector3 direction,
        float distance,
        out Vector3 point,
        out Vector3 normal)
    {
        point = startPoint;
        normal = startNormal;

        var subSteps = Mathf.Max(
            1,
            Mathf.CeilToInt(distance / maximumProbeStep));
        var stepLength = distance / subSteps;
        var followed = false;

        for (var i = 0; i < subSteps; i++)
        {
            // A direction parallel to the normal projects to zero and offers no way forward, so
            // the walk stops.
            direction = Vector3.ProjectOnPlane(direction, normal).normalized;
            if (direction.sqrMagnitude < 0.00000001f)
            {
                break;
            }

            if (!TrySurfaceStep(
                point,
                normal,
                direction,
                stepLength,
                out var hit))
            {
                break;
            }

            // The up vector is carried onto every new normal, not only once per frame.
            transportedUp = StableTangent(transportedUp, hit.normal);
            point = hit.point;
            normal = hit.normal.normalized;
            followed = true;
        }

        return followed;
    }

    /// <summary>
    /// Probes from probeHeight above the proposed point, casting back along the normal up to
    /// probeHeight + probeDistance. On a miss the step is halved and retried, up to
    /// recoveryAttempts extra times: a 0.1 step with 4 attempts tries 0.1, 0.05, 0.025, 0.0125 and
    /// 0.00625.
    /// </summary>
    private bool TrySurfaceStep(
        Vector3 point,
        Vector3 normal,
        Vector3 direction,
        float distance,
        out RaycastHit hit)
    {
        var currentDistance = distance;

        for (var attempt = 0; attempt <= recoveryAttempts; attempt++)
        {
            var origin = point +
                direction * currentDistance +
                normal * probeHeight;

            if (Surface.Raycast(
                new Ray(origin, -normal),
                out hit,
                probeHeight + probeDistance))
            {
                return true;
            }

            currentDistance *= 0.5f;
        }

        // An out parameter must be assigned; callers check the return value before reading it.
        hit = default;
        return false;
    }

    private void StoreSurfaceFrame(Vector3 point, Vector3 normal)
    {
        localSurfacePoint = Surface.transform.InverseTransformPoint(point);
        localSurfaceNormal = Surface.transform
            .InverseTransformDirection(normal)
            .normalized;
    }

    private void UpdateCamera(Vector3 point, Vector3 normal)
    {
        // The target sits hoverDistance along the normal; a zero smooth time snaps there instead
        // of calling SmoothDamp.
        var targetPosition = point + normal * hoverDistance;

        if (positionSmoothTime <= 0f)
        {
            transform.position = targetPosition;
        }
        else
        {
            transform.position = Vector3.SmoothDamp(
                transform.position,
                targetPosition,
                ref smoothedPositionVelocity,
                positionSmoothTime);
        }

        transportedUp = StableTangent(transportedUp, normal);
        // Looking along the negative normal points the camera straight at the surface.
        var targetRotation = Quaternion.LookRotation(-normal, transportedUp);

        // A frame-rate independent blend: sharpness 12 at 60 fps gives t = 1 - e^-0.2, about 0.18
        // per frame; zero or less snaps.
        var t = rotationSharpness <= 0f
            ? 1f
            : 1f - Mathf.Exp(-rotationSharpness * Time.deltaTime);

        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            targetRotation,
            t);
    }

    /// <summary>
    /// Projects preferred onto the plane of normal and normalizes it. When that is near zero, world
    /// up and then world forward are tried; for a non-zero normal they cannot both be parallel to
    /// it, so a unit tangent results.
    /// </summary>
    private static Vector3 StableTangent(Vector3 preferred, Vector3 normal)
    {
        var tangent = Vector3.ProjectOnPlane(preferred, normal);
        if (tangent.sqrMagnitude < 0.00000001f)
        {
            tangent = Vector3.ProjectOnPlane(Vector3.up, normal);
        }

        if (tangent.sqrMagnitude < 0.00000001f)
        {
            tangent = Vector3.ProjectOnPlane(Vector3.forward, normal);
        }

        return tangent.normalized;
    }

    private Vector2 ReadMovementInput()
    {
        // A missing input source gives no movement.
        return input?.Read(this) ?? Vector2.zero;
    }
}
