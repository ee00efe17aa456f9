using UnityEngine;

/// <summary>
/// Rocks the object while it walks: while animating it tilts to +angle and -angle around its
/// local Z axis in turn, switching every interval seconds. Stopping puts it back upright.
/// </summary>
public class StepWobble : MonoBehaviour
{
    public float angle = 5f;
    public float interval = 0.2f;
    public bool isAnimating;

    private Quaternion _restRotation;
    private bool _tiltPositive;
    private float _nextStepTime;

    private void Awake()
    {
        _restRotation = transform.localRotation;
    }

    public void StartAnimating()
    {
        // Starting again while walking keeps the current rhythm and rest pose.
        if (isAnimating) return;

        _restRotation = transform.localRotation;
        isAnimating = true;
        // The first tilt happens on the next Update.
        _nextStepTime = Time.time;
    }

    public void StopAnimating()
    {
        if (!isAnimating) return;

        isAnimating = false;
        transform.localRotation = _restRotation;
    }

    private void Update()
    {
        if (!isAnimating || Time.time < _nextStepTime) return;

        _tiltPositive = !_tiltPositive;
        transform.localRotation = _restRotation * Quaternion.Euler(0f, 0f, _tiltPositive ? angle : -angle);
        _nextStepTime = Time.time + interval;
    }
}
