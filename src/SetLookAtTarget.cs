/*
 * During the Animator's IK pass, aims the look-at at the target with the given weight, unless
 * inactive or no target is set; uses the local Animator when none is assigned. OnAnimatorIK only
 * runs when a layer has IK Pass enabled.
 */
using UnityEngine;

public class SetLookAtTarget : MonoBehaviour
{
    public Animator animator;
    public Transform target;
    public bool isActive = true;
    public float weight = 1;
    
    void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    private void OnAnimatorIK()
    {
        if (!isActive)
        {
            return;
        }
        
        if (target != null)
        {
            animator.SetLookAtPosition(target.position);
            animator.SetLookAtWeight(weight); 
        }
    }
}
