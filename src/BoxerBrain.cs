using System.Collections;
using UnityEngine;

/// <summary>
/// Each interval, the coroutine either punches or steps one foot. Update keeps the boxer facing the
/// opponent. Opponent must be set while AI is enabled.
/// </summary>
public class BoxerBrain : MonoBehaviour
{
    public BoxerController controller;
    public BoxerController opponent;

    [Header("Brain Settings")]
    public bool enableAI = true;
    public bool enableDebugControls = true;

    public float minActionInterval = 0.5f;
    public float maxActionInterval = 1.0f;

    [Header("Movement (Boxing Shuffle)")]
    public float punchRange = 1f;
    public Vector2 stepRange = new Vector2(0.2f, 0.4f); // Min and Max step distance

    // How wide each foot sits on its own side of the line to the opponent (avg → hips centered on shoulders)
    public Vector2 stanceWidth = new Vector2(0.12f, 0.22f);

    [Range(0f, 1f)]
    public float forwardBias = 0.6f; // Tendency to step forward toward opponent

    [Range(0f, 1f)]
    public float aggressionPunchChance = 0.6f; // Chance to punch when in range

    [Header("Timing & Speed")]
    [Tooltip(
        "AR(1) persistence on action interval. Higher = clustered fast/slow beats. 0 = independent uniform draws.")]
    [Range(0f, 0.95f)]
    public float intervalPersistence = 0.75f;

    public float idleInterval = 0.5f;
    private bool _lastStepWasLeft;
    private float _actionInterval;
    private float _floorY;

    private Transform Hips => controller.Hips;

    private void Awake()
    {
        if (controller == null) controller = GetComponent<BoxerController>();
    }

    private void Start()
    {
        if (controller != null && controller.LeftFootTarget != null)
        {
            // The floor height is read once at Start. Every AI foot target starts at this y before
            // StepFoot raycasts for the ground.
            _floorY = controller.LeftFootTarget.position.y;
        }
    }

    private void OnEnable()
    {
        // Starts from the midpoint of the range, so the first beats are not biased toward either
        // end.
        ResetActionInterval();
        StartCoroutine(BrainStepLoop());
    }

    private void OnDisable()
    {
        // Disabling the component alone leaves its coroutines running, so the loop is stopped
        // here and OnEnable starts a single new one.
        StopAllCoroutines();
    }

    private void ResetActionInterval()
    {
        _actionInterval = (minActionInterval + maxActionInterval) * 0.5f;
    }

    private float SampleNextActionInterval()
    {
        float innovation = Random.Range(minActionInterval, maxActionInterval);
        // AR(1) blend example: persistence 0.75, previous 0.75, draw 1.0 gives 0.75*0.75 +
        // 0.25*1.0 = 0.8125. The clamp only bites if min or max change at runtime.
        _actionInterval = intervalPersistence * _actionInterval +
                          (1f - intervalPersistence) * innovation;
        return Mathf.Clamp(_actionInterval, minActionInterval, maxActionInterval);
    }

    private void Update()
    {
        // Continuous look and turn to maintain hip square-ness
        // (kept continuous so the boxer keeps tracking the opponent between punch windups)
        if (enableAI)
        {
            BrainUpdate();
        }

        if (enableDebugControls && controller != null)
        {
            ProcessDebugControls();
        }
    }

    private void BrainUpdate()
    {
        controller.TurnTowards(opponent.Hips.position);
        controller.LookAt(opponent.Head.position);
    }

    private IEnumerator BrainStepLoop()
    {
        while (true)
        {
            // Only execute semi-random main loop when AI is enabled
            if (enableAI)
            {
                var opponentT = opponent.Hips;

                float interval = SampleNextActionInterval();
                // Distance is measured after the wait, so it uses positions at the moment of
                // acting.
                yield return new WaitForSeconds(interval);

                if (Vector3.Distance(Hips.position, opponentT.position) < punchRange &&
                    Random.value < aggressionPunchChance)
                {
                    // Punch
                    if (Random.value < 0.5f)
                        controller.PunchLeft();
                    else
                        controller.PunchRight();
                }
                else
                {
                    // Only steps toggle the foot. Punches don't, so the feet alternate across
                    // steps. The first step is the left foot.
                    _lastStepWasLeft = !_lastStepWasLeft;

                    float stanceDist = Random.Range(stanceWidth.x, stanceWidth.y);
                    // The left foot sits on the negative right side, so the feet straddle the line
                    // to the opponent.
                    float signedStanceDist = _lastStepWasLeft ? -stanceDist : stanceDist;

                    Vector3 towardOpp = opponentT.position - Hips.position;
                    towardOpp.y = 0f;

                    // Boxer's own right vector, consistent with the foot-aim side math
                    Vector3 rightDir = Vector3.Cross(Vector3.up, towardOpp).normalized;

                    float stepMag = Random.Range(stepRange.x, stepRange.y);

                    Vector2 dir = Random.insideUnitCircle;
                    // Forward bias bounded by walk distance so allow forward correctly bounds distance
                    dir.y = Mathf.Min(dir.y + forwardBias, 1f, stepMag);
                    dir = dir.normalized;
                    // Do magnnitude second so it is evenly distributed rather than clustered in center
                    dir *= stepMag;

                    // Local step x maps to the boxer's right and y maps toward the opponent.
                    Vector3 offset = rightDir * dir.x + towardOpp.normalized * dir.y;
                    Vector3 stanceOffset = rightDir * signedStanceDist;

                    Vector3 footTarget = new Vector3(Hips.position.x, _floorY, Hips.position.z)
                                         + offset + stanceOffset;
                    controller.StepFoot(_lastStepWasLeft, footTarget, Quaternion.LookRotation(towardOpp));
                }
            }
            else
            {
                yield return new WaitForSeconds(idleInterval);
            }
        }
    }

    private void ProcessDebugControls()
    {
        // Debug clicks teleport the foot onto the clicked surface so rotation + terrain checks apply.
        if (Input.GetMouseButtonDown(0)) TryStepToMouse(true);
        if (Input.GetMouseButtonDown(1)) TryStepToMouse(false);

        // Manual punches 
        if (Input.GetKeyDown(KeyCode.A)) controller.PunchLeft(opponent.Head.position);
        if (Input.GetKeyDown(KeyCode.S)) controller.PunchRight(opponent.Head.position);
    }

    private void TryStepToMouse(bool isLeft)
    {
        if (Camera.main == null) return;
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Ignores clicks that hit nothing within 100 units.
        if (!Physics.Raycast(ray, out var hit, 100f)) return;

        // Debug clicks should only land on valid floor; ignore props, walls, characters, etc.
        if (!string.IsNullOrEmpty(controller.FloorTag) && !hit.collider.CompareTag(controller.FloorTag))
            return;

        controller.StepFoot(isLeft, hit.point);
    }

    // Debugging gizmos
    private void OnDrawGizmos()
    {
        if (controller == null || Hips == null) return;

        // Draw punch range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(Hips.position, punchRange);
    }
}
