/*
 * Pins a humanoid's feet to two target transforms during the Animator's IK pass while ikActive is
 * on, and hands the feet back to the animation when it is off. Unity calls OnAnimatorIK only for
 * Animator layers that have IK Pass enabled, so without that setting this component does nothing.
 * Each foot is handled on its own, so one target can be set and the other left empty.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PinFeet : MonoBehaviour
{
    protected Animator animator;
    public bool ikActive = false;
    public Transform rightFootObj = null;
    public Transform leftFootObj = null;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // pin feet to target objects
    void OnAnimatorIK()
    {
        // Skips all IK until Start has cached the Animator.
        if (animator)
        {
            if (ikActive)
            {
                // Weight 1 makes IK fully replace the animated position and rotation of this foot
                // with the target's world pose.
                if (rightFootObj != null)
                {
                    animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1.0f);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1.0f);
                    animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootObj.position);
                    animator.SetIKRotation(AvatarIKGoal.RightFoot, rightFootObj.rotation);
                }

                // Same as the right foot; a null target leaves this foot's weights untouched here.
                if (leftFootObj != null)
                {
                    animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1.0f);
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1.0f);
                    animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootObj.position);
                    animator.SetIKRotation(AvatarIKGoal.LeftFoot, leftFootObj.rotation);
                }
            }
            else
            {
                // Zero weights give both feet fully back to the animation, position and rotation
                // alike, whether or not targets are set.
                animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0f);
                animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0f);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
            }
        }
    }
}
