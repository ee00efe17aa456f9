/*
 * Orbits the camera around a target about the world vertical axis, steered by the x component of a
 * pluggable 2D input. The offset from target to camera is captured from their current positions on
 * enable, on SetTarget, or on the first LateUpdate after a target appears. Each frame that offset
 * is rotated by input times degreesPerSecond times frame time. The camera is then placed at target
 * plus offset and, optionally, turned to face the target. Losing the target clears the initialized
 * flag, so the offset is captured again when one returns.
 */
using torrirex.common;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class CameraOrbitController : MonoBehaviour
{
    [Header("Orbit")]
    [SerializeField]
    [Min(0f)]
    private float degreesPerSecond = 30f;

    [SerializeField]
    private bool lookAtTarget = true;

    [Header("Input")]
    [SerializeReference]
    private Vector2InputSource input = new CompositeVector2InputSource(
        new PointerEdgeVector2InputSource(
            PointerEdgeDirection.PerAxis,
            PointerEdgeMarginUnit.ViewportFraction,
            0.15f,
            false,
            true,
            Vector2.right),
        new KeyboardVector2InputSource(false, true));

    [SerializeField]
    private Transform target;

    [SerializeField]
    private bool invertDirection;

    private Vector3 orbitOffset;
    private bool initialized;

    private void OnEnable()
    {
        InitializeOrbit();
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            initialized = false;
            return;
        }

        if (!initialized)
        {
            InitializeOrbit();
        }

        var direction = ReadOrbitDirection();
        if (invertDirection)
        {
            direction = -direction;
        }

        if (!Mathf.Approximately(direction, 0f))
        {
            orbitOffset = Quaternion.AngleAxis(
                direction * degreesPerSecond * Time.deltaTime,
                Vector3.up) * orbitOffset;
        }

        transform.position = target.position + orbitOffset;

        if (lookAtTarget && orbitOffset.sqrMagnitude > 0.00000001f)
        {
            transform.rotation = Quaternion.LookRotation(-orbitOffset, Vector3.up);
        }
    }

    public void InitializeOrbit()
    {
        if (target == null)
        {
            initialized = false;
            return;
        }

        orbitOffset = transform.position - target.position;
        // A camera sitting on the target gives a zero offset that cannot be rotated, so it stays
        // uninitialized and LateUpdate retries the capture each frame.
        initialized = orbitOffset.sqrMagnitude > 0.00000001f;
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        InitializeOrbit();
    }

    private float ReadOrbitDirection()
    {
        // A missing input source reads as no rotation.
        return input?.Read(this).x ?? 0f;
    }
}
