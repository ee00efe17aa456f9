using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves IK targets. Punches use DOTween sequences on the hands and hips. Steps use a 0 to 1 float
/// tween on one foot target.
/// </summary>
public class BoxerController : MonoBehaviour
{
    [Header("IK Targets")]
    [SerializeField] private Transform leftHandTarget;
    [SerializeField] private Transform rightHandTarget;
    [SerializeField] private Transform leftFootTarget;
    [SerializeField] private Transform rightFootTarget;
    [SerializeField] private Transform lookAtTarget;

    [Header("Poses")]
    [SerializeField] private Transform leftHandRest;
    [SerializeField] private Transform leftHandPunch;
    [SerializeField] private Transform rightHandRest;
    [SerializeField] private Transform rightHandPunch;
    [SerializeField] private Transform hipRest;
    [SerializeField] private Transform hipLeftPunch;
    [SerializeField] private Transform hipRightPunch;

    [Header("Bones")]
    [SerializeField] private Transform head;
    [SerializeField] private Transform hipTarget;
    [Tooltip("The actual parent GameObject of the entire skeleton (usually 'Hips'). We will kinematically drive this before IK solves!")]
    [SerializeField] private Transform actualHipsRoot;

    private float _initialHipHeightOffset;
    private float _initialActualHipsHeightOffset;

    [Header("Settings")]
    [SerializeField] private float punchDuration = 0.1f;
    [SerializeField] private float returnDuration = 0.2f;
    [SerializeField] private Ease punchEase = Ease.OutQuad;
    [SerializeField] private Ease returnEase = Ease.InQuad;
    [Tooltip("If true, mathematically aligns the hips perpendicular to the feet so the boxer faces outward.")]
    [SerializeField] private bool matchHipRotationToFeet = true;
    
    [Header("Step Settings")]
    [SerializeField] private float stepDuration = 0.3f;
    [SerializeField] private float stepArcHeight = 0.3f;
    [Tooltip("The physics Tag required to click and step on (e.g. 'Floor')")]
    [SerializeField] private string floorTag = "Floor";
    [SerializeField] private Ease stepEase = Ease.InOutQuad;

    public Transform Hips => hipTarget;
    public Transform Head => head;
    public Transform LeftFootTarget => leftFootTarget;
    public string FloorTag => floorTag;

    private Sequence _leftHandSeq;
    private Sequence _rightHandSeq;
    private Sequence _hipsSeq;

    private void Start()
    {
        if (hipRest != null && leftFootTarget != null && rightFootTarget != null)
        {
            var initialFeetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            // These offsets are fixed at Start, so the hips keep their starting height above the
            // feet midpoint as the feet move.
            _initialHipHeightOffset = hipRest.position.y - initialFeetCenter.y;
        }

        if (actualHipsRoot != null && leftFootTarget != null && rightFootTarget != null)
        {
            var initialFeetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            _initialActualHipsHeightOffset = actualHipsRoot.position.y - initialFeetCenter.y;
        }
    }

    // By running in Update (before IK in LateUpdate), we kinematically drive the true structural root. 
    // The Animator (No Root Motion) then evaluates its clip overlay gracefully on top of us!
    private void Update()
    {
        if (actualHipsRoot != null && leftFootTarget != null && rightFootTarget != null)
        {
            Vector3 feetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            // Example: feet at y 0 and 0.2 give a center of 0.1. An offset of 0.9 puts the hips
            // root at 1.0.
            actualHipsRoot.position = new Vector3(
                feetCenter.x,
                feetCenter.y + _initialActualHipsHeightOffset,
                feetCenter.z
            );
        }
    }
    
    private void LateUpdate()
    {
        // Update hipRest to compute exactly centered between feet, so FBIK pulls the hips directly under the feet.
        if (leftFootTarget != null && rightFootTarget != null && hipRest != null)
        {
            // hipRest is overwritten every frame. A punch's return leg uses the rest pose read
            // when that punch started.
            Vector3 feetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            
            // Keep the horizontal/depth position locked directly over the center of the feet
            hipRest.position = new Vector3(feetCenter.x, feetCenter.y + _initialHipHeightOffset, feetCenter.z);
            
            if (matchHipRotationToFeet)
            {
                // Determine the mathematical "RightDir" from the feet:
                Vector3 derivedRightDir = rightFootTarget.position - leftFootTarget.position;
                derivedRightDir.y = 0;
                
                // Feet closer than about 0.032 horizontally leave the previous rotation in place,
                // since the direction would be unreliable.
                if (derivedRightDir.sqrMagnitude > 0.001f)
                {
                    // The "hipForward" is perfectly perpendicular to the right direction and world-up.
                    Vector3 hipForward = Vector3.Cross(derivedRightDir, Vector3.up).normalized;
                    
                    hipRest.rotation = Quaternion.LookRotation(hipForward, Vector3.up);
                }
            }
        }
    }

    public void LookAt(Vector3 position)
    {
        lookAtTarget.position = position;
    }

    public void TurnTowards(Vector3 position)
    {
        // Keep the rotation on the horizontal plane
        position.y = hipTarget.position.y;
        // Setting y to its own height limits this to yaw.
        hipTarget.LookAt(position);
    }

    public void StepFoot(bool isLeft, Vector3 targetPosition, Quaternion? rotation = null)
    {
        // First check all of the raycast hits from here as it might be overlapping
        var hits = Physics.RaycastAll(new Ray(targetPosition + Vector3.up * 5f, Vector3.down), 10f);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        // Use the first thing which is not us as the ground
        // For example, for stepping onto registered props with different heights such as a jump box
        foreach (var hit in hits)
        {
            // Skips this boxer's own colliders. If no hit qualifies, the given target is used
            // unchanged.
            if (!hit.collider.transform.IsChildOf(transform))
            {
                if (string.IsNullOrEmpty(floorTag) || hit.collider.CompareTag(floorTag))
                {
                    targetPosition = hit.point;
                    break;
                }
            }
        }

        _StepFoot(isLeft, targetPosition, rotation);
    }

    private void _StepFoot(bool isLeft, Vector3 targetPosition, Quaternion? rotation = null) 
    {
        Transform footTarget = isLeft ? leftFootTarget : rightFootTarget;
        if (footTarget == null) return;

        Vector3 startPos = footTarget.position;
        Vector3 endPos = targetPosition;
        Quaternion startRot = footTarget.rotation;
        Quaternion? endRot = rotation;

        // Kill existing step tweens specifically for this foot to prevent jitter
        footTarget.DOKill();

        float t = 0f;
        // t goes from 0 to 1 with stepEase applied. The arc is sin(pi*t) times stepArcHeight, so
        // it is 0 at both ends and peaks at 0.3 at t 0.5 by default.
        DOTween.To(() => t, x => {
            t = x;
            // Lerp X and Z linearly
            float currentX = Mathf.Lerp(startPos.x, endPos.x, t);
            float currentZ = Mathf.Lerp(startPos.z, endPos.z, t);
            // Lerp Y linearly from start to target, plus the parabolic arc
            float currentY = Mathf.Lerp(startPos.y, endPos.y, t);
            float arcOffset = Mathf.Sin(t * Mathf.PI) * stepArcHeight;
            
            footTarget.position = new Vector3(currentX, currentY + arcOffset, currentZ);
            
            if (endRot.HasValue)
            {
                // Rotation changes only when given, so debug clicks keep the foot's rotation.
                footTarget.rotation = Quaternion.Slerp(startRot, endRot.Value, t);
            }
        }, 1f, stepDuration)
        .SetEase(stepEase)
        .SetTarget(footTarget);
    }

    public void PunchRight(Vector3? position= null, Quaternion? rotation= null)
    {
        Punch(false, position, rotation);
    }

    public void PunchLeft(Vector3? position = null, Quaternion? rotation=null)
    {
        Punch(true, position, rotation);
    }

    public void Punch(bool isLeft, Vector3? position =  null, Quaternion? rotation= null)
    {
        // Without arguments, the authored punch pose is used.
        position ??= isLeft ? leftHandPunch.position : rightHandPunch.position;
        rotation ??= isLeft ? leftHandPunch.rotation : rightHandPunch.rotation;
        StartPunchSequence(isLeft ? leftHandTarget : rightHandTarget, isLeft ? leftHandRest : rightHandRest, position.Value, rotation.Value, isLeft ? hipLeftPunch : hipRightPunch);
    }

    private void StartPunchSequence(Transform hand, Transform handRest, Vector3 handPunchPos, Quaternion handPunchRot, Transform hipPunch)
    {
        // The hand is identified by reference, so any transform other than leftHandTarget counts
        // as right.
        bool isLeft = hand == leftHandTarget;

        // Kill existing sequences for this hand if swinging with the same arm again.
        // This ensures a newly triggered punch instantly overrides an unfinished swing.
        if (isLeft && _leftHandSeq != null && _leftHandSeq.IsActive())
            _leftHandSeq.Kill(false);

        if (!isLeft && _rightHandSeq != null && _rightHandSeq.IsActive())
            _rightHandSeq.Kill(false);

        // Hips & Chest use a global combined sequence
        if (_hipsSeq != null && _hipsSeq.IsActive())
            _hipsSeq.Kill(false);

        // Dynamically instruct physical ragdoll to satisfy movement requirements
        var ragdoll = GetComponentInParent<BoxerRagdoll>();
        if (ragdoll != null)
        {
            ragdoll.SetPunching(isLeft, true);
        }

        // Create Hand Sequence specific to this hand so it plays at 100% max speed natively
        Sequence handSeq = DOTween.Sequence();
        if (isLeft) _leftHandSeq = handSeq;
        else _rightHandSeq = handSeq;

        AddMotionToSequence(handSeq, hand, handRest, handPunchPos, handPunchRot);

        // Create Hips/Chest Sequence dynamically (driven directly by hipTarget, no normalized scale)
        _hipsSeq = DOTween.Sequence();
        AddMotionToSequence(_hipsSeq, hipTarget, hipRest, hipPunch.position, hipPunch.rotation);
        
        // On complete we can reset the ragdoll, if it wasn't interrupted it will follow this sequence
        handSeq.OnComplete(() => 
        {
            if (ragdoll != null) ragdoll.SetPunching(isLeft, false);
        });

        // Safely fall back to releasing the ragdoll if this specific sequence is ripped out mid-flight by a subsequent punch
        handSeq.OnKill(() => 
        {
            // Releases the arm only if no tween on this hand remains, so a replacing punch keeps
            // it set.
            if (ragdoll != null && !DOTween.IsTweening(hand)) ragdoll.SetPunching(isLeft, false);
        });
    }

    /// <summary>
    /// Adds a punch leg at time 0 and a return leg at punchDuration. Each leg tweens position and
    /// rotation. The rest pose is read now, not when the return starts. A missing target or rest
    /// leaves the sequence empty.
    /// </summary>
    private void AddMotionToSequence(Sequence seq, Transform target, Transform rest, Vector3 punchPos, Quaternion punchRot)
    {
        if (target == null || rest == null) return;

        // Move to punch (Positional + Rotational)
        seq.Insert(0f, target.DOMove(punchPos, punchDuration).SetEase(punchEase));
        seq.Insert(0f, target.DORotateQuaternion(punchRot, punchDuration).SetEase(punchEase));

        // Return to rest (Positional + Rotational)
        seq.Insert(punchDuration, target.DOMove(rest.position, returnDuration).SetEase(returnEase));
        seq.Insert(punchDuration, target.DORotateQuaternion(rest.rotation, returnDuration).SetEase(returnEase));
    }
}
