/*
 * Lifts a rigidbody capsule out of a box-shaped sea in proportion to how deep it overlaps the sea,
 * and raises its damping from the air value toward the fluid value as it sinks.
 */
using UnityEngine;

public class Buoyant : MonoBehaviour
{
    public float airDrag = 0.5f;
    public float fluidDrag = 5f;
    public BoxCollider sea;
    public float density;

    private Rigidbody _rb;
    private CapsuleCollider _collider;

    void Start()
    {
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<CapsuleCollider>();
    }

    void Update()
    {
        Physics.ComputePenetration(
            sea, sea.transform.position, sea.transform.rotation,
            _collider, transform.position, transform.rotation,
            out Vector3 direction, out float distance);

        // Gravity points down, so the negated product pushes upward, growing with overlap depth
        // and density.
        Vector3 force = -density * distance * Physics.gravity;

        // World length of the capsule along its own axis: the lossyScale component chosen by the
        // capsule's direction index (0 = x, 1 = y, 2 = z) times its height.
        float capsuleLength = transform.lossyScale[_collider.direction] * _collider.height;
        // Lerp clamps the fraction to 0..1, so half a capsule under gives the midpoint of air and
        // fluid drag.
        float drag = Mathf.Lerp(airDrag, fluidDrag, distance/capsuleLength);
        _rb.linearDamping = drag;

        _rb.AddForce(force * Time.deltaTime, ForceMode.Force);
    }
}
