using UnityEngine;

/// <summary>
/// The boxer's physical ragdoll. Each arm is a chain of rigidbodies (shoulder to hand) simulated by
/// physics, except while it punches: then the arm's bodies are kinematic and its hand body follows
/// the hand target the <see cref="BoxerController"/> tweens; when the punch is released they go back
/// to the ragdoll.
/// </summary>
public class BoxerRagdoll : MonoBehaviour
{
    [SerializeField] private Rigidbody[] leftArm = new Rigidbody[0];
    [SerializeField] private Rigidbody[] rightArm = new Rigidbody[0];
    [Tooltip("The hand IK targets the punches tween (the same ones the BoxerController moves).")]
    [SerializeField] private Transform leftHandTarget;
    [SerializeField] private Transform rightHandTarget;

    private bool _leftPunching;
    private bool _rightPunching;

    public void SetPunching(bool isLeft, bool punching)
    {
        if (isLeft) _leftPunching = punching;
        else _rightPunching = punching;
        foreach (var body in isLeft ? leftArm : rightArm)
        {
            if (body != null) body.isKinematic = punching;
        }
    }

    private void FixedUpdate()
    {
        if (_leftPunching) Follow(leftArm, leftHandTarget);
        if (_rightPunching) Follow(rightArm, rightHandTarget);
    }

    private static void Follow(Rigidbody[] arm, Transform handTarget)
    {
        if (handTarget == null || arm.Length == 0 || arm[arm.Length - 1] == null) return;
        var hand = arm[arm.Length - 1];
        hand.MovePosition(handTarget.position);
        hand.MoveRotation(handTarget.rotation);
    }
}
