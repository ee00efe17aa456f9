/*
 * Makes a sheep wander near where it spawned. After each idle wait it picks a random point within
 * searchRadius of its start, flips to face that way, and walks there at a steady speed with the
 * step wobble running. The wobble stops when it arrives, and the cycle repeats as long as the
 * object is active. In the editor, a gizmo draws the wander area.
 */
using System.Collections;
using torrirex.common;
using UnityEngine;

public class _20260101Sheep : MonoBehaviour
{
    public float moveSpeed = 1f;
    public float searchRadius = 3f;
    public float idleInterval = 10f;

    [Header("Animation Settings")]
    public float wobbleAngle = 5f;
    public float wobbleInterval = 0.2f;

    private StepWobble _wobble;
    /// <summary>
    /// Cached once at Start so every target stays centred on the spawn point instead of drifting
    /// with each walk.
    /// </summary>
    private Vector3 _startPos;

    private void Start()
    {
        _startPos = transform.position;

        // Find or add StepWobble component
        _wobble = GetComponent<StepWobble>();
        if (_wobble == null)
        {
            _wobble = gameObject.AddComponent<StepWobble>();
        }

        _wobble.angle = wobbleAngle;
        _wobble.interval = wobbleInterval;
        // Starts still; the wobble runs only during walks.
        _wobble.isAnimating = false;

        StartCoroutine(IdleRoutine());
    }

    private IEnumerator IdleRoutine()
    {
        while (true)
        {
            // Wait for a bit before moving again
            yield return new WaitForSeconds(idleInterval);

            // Pick a random target on the XY plane around the start position
            var targetPos = _startPos + (Vector3)(Random.insideUnitCircle * searchRadius);
            // Keeps the current depth, since insideUnitCircle only offsets x and y.
            targetPos.z = transform.position.z;

            // Face the target direction
            if (targetPos.x > transform.position.x)
            {
                // Uses a negative x scale when the target lies to the right and a positive one
                // otherwise, keeping the size unchanged.
                transform.localScale = new Vector3(-1 * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
            else
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }

            // Start walking
            _wobble.StartAnimating();

            // Move to target
            while (Vector3.Distance(transform.position, targetPos) > 0.01f)
            {
                // MoveTowards never overshoots, so the 0.01 check ends the loop; at moveSpeed 1 a
                // 3-unit walk takes about 3 seconds.
                transform.position = Vector3.MoveTowards(transform.position, targetPos, moveSpeed * Time.deltaTime);
                yield return null;
            }

            // Stop walking
            _wobble.StopAnimating();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // During play the sheep has moved, so the cached start position marks the real wander
        // area.
        Gizmos.DrawWireSphere(Application.isPlaying ? _startPos : transform.position, searchRadius);
    }
}
