/*
 * Plays a kick-and-return animation on this transform's local position, and optionally its local
 * rotation, each time Trigger is called. The rest pose is captured in Start. Each Trigger kills
 * any running sequence, snaps back to that pose and builds a new sequence, so repeated shots never
 * drift. Optional randomization scales each axis of the kick by up to ±randomVariation.
 */
using DG.Tweening;
using UnityEngine;

public class Recoil : MonoBehaviour
{
    [Header("Recoil Settings")]
    [Tooltip("How far to recoil (in local space)")]
    public Vector3 recoilAmount = new Vector3(0, -0.1f, 0);
    [Tooltip("Duration of the recoil kick")]
    public float recoilDuration = 0.1f;
    [Tooltip("Duration to return to original position")]
    public float returnDuration = 0.3f;
    [Tooltip("Rotation recoil amount (in degrees)")]
    public Vector3 rotationRecoilAmount = new Vector3(-5f, 0, 0);
    
    [Header("Rotation Recoil (Optional)")]
    [Tooltip("Enable rotation recoil")]
    public bool useRotationRecoil = false;

    [Header("Easing")]
    [Tooltip("Ease type for recoil kick")]
    public Ease recoilEase = Ease.OutQuad;
    [Tooltip("Ease type for return")]
    public Ease returnEase = Ease.OutQuad;

    [Header("Randomization")]
    [Tooltip("Add random variation to recoil")]
    public bool randomizeRecoil;
    [Tooltip("Random variation amount (0-1, multiplies recoil amount)")]
    [Range(0f, 1f)]
    public float randomVariation = 0.2f;

    private Vector3 originalPosition;
    private Quaternion originalRotation;
    private Sequence currentRecoilSequence;

    void Start()
    {
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation;
    }


    public void Trigger()
    {
        // Kill any existing recoil animation
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }

        // With randomization, each axis becomes recoilAmount × (1 + r), with r between
        // -randomVariation and randomVariation; e.g. y = -0.1 with variation 0.2 lands between
        // -0.12 and -0.08. Axes set to zero stay zero.
        Vector3 actualRecoil = recoilAmount;

        if (randomizeRecoil)
        {
            float randomX = Random.Range(-randomVariation, randomVariation);
            float randomY = Random.Range(-randomVariation, randomVariation);
            float randomZ = Random.Range(-randomVariation, randomVariation);
            actualRecoil += new Vector3(
                recoilAmount.x * randomX,
                recoilAmount.y * randomY,
                recoilAmount.z * randomZ
            );
        }

        // Snapping to the rest pose first makes every kick start from the same place, even when
        // the previous kick was cut off mid-flight.
        transform.localPosition = originalPosition;
        transform.localRotation = originalRotation;

        // Create position recoil animation
        currentRecoilSequence = DOTween.Sequence();

        // Position recoil
        currentRecoilSequence.Append(
            transform.DOLocalMove(originalPosition + actualRecoil, recoilDuration)
                .SetEase(recoilEase)
        );
        // Appended after the kick, so the position return starts at recoilDuration and the
        // sequence lasts recoilDuration + returnDuration.
        currentRecoilSequence.Append(
            transform.DOLocalMove(originalPosition, returnDuration)
                .SetEase(returnEase)
        );

        // Rotation recoil (if enabled)
        if (useRotationRecoil)
        {
            Vector3 actualRotRecoil = rotationRecoilAmount;
            if (randomizeRecoil)
            {
                // Each axis varies by the same ±randomVariation fraction as the position kick;
                // e.g. -5 degrees with variation 0.2 gives between -6 and -4 degrees.
                actualRotRecoil += new Vector3(
                    Random.Range(-rotationRecoilAmount.x * randomVariation, rotationRecoilAmount.x * randomVariation),
                    Random.Range(-rotationRecoilAmount.y * randomVariation, rotationRecoilAmount.y * randomVariation),
                    Random.Range(-rotationRecoilAmount.z * randomVariation, rotationRecoilAmount.z * randomVariation)
                );
            }

            // Inserted at time 0 so the rotation kick runs alongside the position kick. The
            // rotation return is inserted at recoilDuration so it lines up with the position
            // return.
            currentRecoilSequence.Insert(0,
                transform.DOLocalRotate(originalRotation.eulerAngles + actualRotRecoil, recoilDuration, RotateMode.Fast)
                    .SetEase(recoilEase)
            );
            currentRecoilSequence.Insert(recoilDuration,
                transform.DOLocalRotate(originalRotation.eulerAngles, returnDuration, RotateMode.Fast)
                    .SetEase(returnEase)
            );
        }
    }

    /// <summary>
    /// Killing the sequence leaves the transform wherever the animation stopped; the next Trigger
    /// snaps it back to the rest pose.
    /// </summary>
    void OnDisable()
    {
        // Kill animation when disabled to prevent stuttering
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }
    }

    void OnDestroy()
    {
        // Clean up animation when destroyed
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }
    }
}
