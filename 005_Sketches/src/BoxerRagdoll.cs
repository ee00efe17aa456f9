using UnityEngine;

/// <summary>
/// The boxer's physical ragdoll. Each arm is a chain of rigidbodies simulated by physics, except
/// while it punches: then the arm's bodies are kinematic and follow the punch the
/// <see cref="BoxerController"/> tweens (IK pose); when the punch is released they go back to the
/// ragdoll.
/// </summary>
public class BoxerRagdoll : MonoBehaviour
{
    [SerializeField] private Rigidbody[] leftArm = new Rigidbody[0];
    [SerializeField] private Rigidbody[] rightArm = new Rigidbody[0];

    public void SetPunching(bool isLeft, bool punching)
    {
        foreach (var body in isLeft ? leftArm : rightArm)
        {
            if (body != null) body.isKinematic = punching;
        }
    }
}
