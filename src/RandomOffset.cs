/*
 * Sets a float Animator parameter once at start, to a random 0..1 value when random is set or to
 * val otherwise, using this object's Animator if none is assigned.
 */
using System;
using UnityEngine;

public class RandomOffset : MonoBehaviour
{
    public Animator animator;
    public bool random;
    public string offsetParamName = "Offset";
    public float val;
    
    void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (random)
        {
            val = UnityEngine.Random.value;
        }
        
        animator.SetFloat(offsetParamName, val);
    }

    void Update()
    {
        
    }
}
