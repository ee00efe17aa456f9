/*
 * Shakes a kinematic rigidbody cup around its starting position while an Obi emitter fills it,
 * with keyboard control of frequency and motion pattern. Start records the rest position and sets
 * the emitter to stream. Update handles keys and stops emission after fillSeconds by zeroing the
 * emitter speed. FixedUpdate moves the body to the rest position plus a sine offset on each
 * physics step, and OnGUI shows the current frequency and mode.
 */
using Obi;
using UnityEngine;

/// <summary>
/// Drives the resonance cup on a plain Rigidbody.
/// Keys: [ ] frequency, H horizontal, R reset.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(ObiRigidbody))]
public class CoffeeCupResonanceDriver : MonoBehaviour
{
    public ObiEmitter emitter;

    public float fillSeconds = 2.5f;

    public float fillSpeed = 1.2f;

    [Header("Vibration")]
    public float frequencyHz = 8f;

    public float verticalAmplitude = 0.0015f;

    public float horizontalAmplitude = 0.0012f;

    public bool horizontalMode;

    Rigidbody _rigidbody;
    Vector3 _restPosition;
    float _fillTimer;
    bool _filled;

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        // Kinematic, so the body follows MovePosition exactly and pushes the fluid without
        // reacting to it or falling.
        _rigidbody.isKinematic = true;
        _rigidbody.useGravity = false;
    }

    void Start()
    {
        // FixedUpdate adds offsets to this fixed point rather than accumulating them, so the
        // motion does not drift over time.
        _restPosition = transform.position;
        if (emitter != null)
        {
            emitter.emissionMethod = ObiEmitter.EmissionMethod.STREAM;
            emitter.speed = fillSpeed;
            emitter.inheritVelocity = 0.2f;
        }
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftBracket))
        {
            // Holding a key sweeps the frequency at 8 Hz per second, with a floor of 0.5 Hz; the
            // upward sweep has no cap.
            frequencyHz = Mathf.Max(0.5f, frequencyHz - Time.deltaTime * 8f);
        }

        if (Input.GetKey(KeyCode.RightBracket))
        {
            frequencyHz += Time.deltaTime * 8f;
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            horizontalMode = !horizontalMode;
        }

        if (Input.GetKeyDown(KeyCode.R) && emitter != null)
        {
            // Reset clears all particles and restarts the fill timer with the original stream
            // speed.
            emitter.KillAll();
            _fillTimer = 0f;
            _filled = false;
            emitter.speed = fillSpeed;
        }

        if (!_filled && emitter != null)
        {
            _fillTimer += Time.deltaTime;
            if (_fillTimer >= fillSeconds)
            {
                // Zero speed ends the stream; with the defaults, emission stops 2.5 s after start
                // or reset.
                emitter.speed = 0f;
                _filled = true;
            }
        }
    }

    void FixedUpdate()
    {
        var omega = frequencyHz * Mathf.PI * 2f;
        // Phase is taken from absolute time rather than accumulated; at 8 Hz, omega is about 50.3
        // rad/s.
        var phase = omega * Time.time;
        Vector3 offset;

        if (horizontalMode)
        {
            // Sine on X and cosine on Z trace a horizontal circle of radius horizontalAmplitude,
            // starting at (0, 0, amplitude) when the phase is 0.
            offset = new Vector3(
                Mathf.Sin(phase) * horizontalAmplitude,
                0f,
                Mathf.Cos(phase) * horizontalAmplitude);
        }
        else
        {
            // Vertical mode moves along Y only; the default amplitude of 0.0015 gives ±1.5 mm.
            offset = new Vector3(0f, Mathf.Sin(phase) * verticalAmplitude, 0f);
        }

        _rigidbody.MovePosition(_restPosition + offset);
    }

    void OnGUI()
    {
        GUI.Box(new Rect(10f, 10f, 420f, 96f), "Coffee cup resonance (Obi fluid)");

        GUI.Label(
            new Rect(20f, 32f, 400f, 20f),
            $"Frequency: {frequencyHz:0.0} Hz  ([ / ] to sweep)");

        GUI.Label(
            new Rect(20f, 50f, 400f, 20f),
            horizontalMode ? "Mode: horizontal orbit  (H = toggle vertical)" : "Mode: vertical  (H = toggle horizontal orbit)");

        GUI.Label(
            new Rect(20f, 68f, 400f, 20f),
            "R = reset fluid");
    }
}
