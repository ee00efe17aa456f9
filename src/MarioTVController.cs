using Plundertools;
using UnityEngine;
using UnityHawk;

public class MarioTVController : MonoBehaviour
{
	public Emulator marioEmulator;
	public Emulator turokEmulator;
	public Material marioMaterial;
	[Header("Animation Settings")]
	[Tooltip("Duration of the hue shift and background alpha animation in seconds")]
	public float animationDuration = 60f;

	private float t;

	void Start()
	{
		// Deactivate Turok's CaptureTexture component and mute his AudioSource at start
		var turokCapture = turokEmulator.GetComponent<CaptureTexture>();
		// Turok starts hidden and silent; ActivateTurok turns the capture and sound back on.
		turokCapture.enabled = false;
		var turokAudioSource = turokEmulator.GetComponent<AudioSource>();
		turokAudioSource.mute = true;

		turokEmulator.OnRunning += () =>
		{
			// Pausing Turok as soon as it runs holds the game still until ActivateTurok unpauses
			// it.
			turokEmulator.Pause();
			// Add callback for health address changes
			turokEmulator.WatchUnsigned(2889093, 1, true, null, v =>
			{
				// Health 0-30 values mapped to 0-2176
				var scaled = Mathf.RoundToInt(Mathf.Lerp(0f, 2176f, Mathf.Clamp01(v / 30f)));
				marioEmulator.WriteUnsigned(3387934, (uint)scaled, 2, true);
			});
		};

		// Set initial material property values
		marioMaterial.SetFloat("_HueShift", 0f);
		// Update overwrites this value on the first frame, starting the fade from .25.
		marioMaterial.SetFloat("_BackgroundAlpha", 1f);
	}

	void Update()
	{
		t += Time.deltaTime;
		float normalizedTime = Mathf.Clamp01(t / animationDuration);

		// Calculate background alpha with log curve: 0.25 to 0
		// log(1 + x * (e - 1)) maps [0,1] to [0,1]
		float logCurve = Mathf.Log(normalizedTime * (Mathf.Exp(1f) - 1f) + 1f);
		float backgroundAlpha = Mathf.Lerp(.25f, 0f, logCurve);


		// Apply to material properties
		marioMaterial.SetFloat("_BackgroundAlpha", backgroundAlpha);
	}


	// Public method to activate Turok (call this when ready)
	public void ActivateTurok()
	{
		var turokCapture = turokEmulator.GetComponent<CaptureTexture>();
		turokCapture.enabled = true;

		var turokAudioSource = turokEmulator.GetComponent<AudioSource>();
		turokAudioSource.mute = false;

		turokEmulator.Unpause();
	}

}
