using System;
using UnityEngine;
using UnityEngine.Events;



/// <summary>
/// Extended UnityEvent class to support broadcasting the Animator.OnAnimatorMove event
/// </summary>
[Serializable]
public class AnimatorMoveEvent : UnityEvent<Vector3, Quaternion> { }
