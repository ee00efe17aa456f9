using UnityEngine;

/// <summary>
/// Computes average color from a render texture and sets a light's color.
/// Attach this to a GameObject with a Light component.
/// </summary>
public class ColorFromRenderTexture : MonoBehaviour
{
	[Header("Render Texture Settings")]
	[Tooltip("The render texture to sample colors from")]
	public RenderTexture sourceRenderTexture;

	[Header("Light Settings")]
	[Tooltip("The light component to control (if null, will find one on this object)")]
	public Light targetLight;

	[Header("Update Settings")]
	[Tooltip("How often to update the light color (in seconds). 0 = every frame")]
	public float updateInterval = 0.1f;

	[Tooltip("Whether to update automatically")]
	public bool autoUpdate = true;

	[Header("Color Processing")]
	[Tooltip("Saturation multiplier for the sampled color")]
	[Range(0f, 2f)]
	public float saturationMultiplier = 1f;

	[Tooltip("Max brightness of output color (min brightness is 0)")]
	[Range(0f, 1f)]
	public float maxBrightness = 1f;

	[Tooltip("Curve to apply to brightness (should map 0-1 to 0-1)")]
	public AnimationCurve brightnessCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

	[Tooltip("Whether to use the average color or the center pixel")]
	public bool useAverageColor = true;

	[Header("Debug")]
	[SerializeField]
	[Tooltip("Current average color")]
	private Color currentColor;
	[SerializeField]
	[Tooltip("Last update time")]
	private float lastUpdateTime;

	// Cache for performance
	private Texture2D tempTexture;

	void Start()
	{
		// Get light component if not assigned
		if (targetLight == null)
		{
			targetLight = GetComponent<Light>();
		}

		if (targetLight == null)
		{
			Debug.LogError("ColorFromRenderTexture: No Light component found on this object!");
			// Without a light and a source texture there is nothing to drive, so disabling stops
			// Update from running.
			enabled = false;
			return;
		}

		if (sourceRenderTexture == null)
		{
			Debug.LogError("ColorFromRenderTexture: No source render texture assigned!");
			enabled = false;
			return;
		}

		// Initial update
		UpdateLightColor();
	}

	void Update()
	{
		if (!autoUpdate || sourceRenderTexture == null || targetLight == null)
			return;

		// Check if it's time to update
		if (updateInterval <= 0f || Time.time - lastUpdateTime >= updateInterval)
		{
			UpdateLightColor();
			lastUpdateTime = Time.time;
		}
	}

	/// <summary>
	/// Manually trigger a color update from the render texture
	/// </summary>
	[ContextMenu("Update Light Color")]
	public void UpdateLightColor()
	{

		if (sourceRenderTexture == null || targetLight == null)
			return;

		if (tempTexture == null)
			tempTexture = new Texture2D(sourceRenderTexture.width, sourceRenderTexture.height, TextureFormat.RGB24, false);

		// Calculate average color from render texture
		Color sampledColor = SampleColorFromRenderTexture();

		// Apply color processing
		Color processedColor = ApplyColorProcessing(sampledColor);

		// Set light color
		targetLight.color = processedColor;

		// Store for debug display
		currentColor = processedColor;
	}

	/// <summary>
	/// Sample color from the render texture
	/// </summary>
	private Color SampleColorFromRenderTexture()
	{
		// Store current active render texture
		RenderTexture previousActive = RenderTexture.active;

		// Set our render texture as active
		RenderTexture.active = sourceRenderTexture;

		// Read pixels from render texture
		tempTexture.ReadPixels(new Rect(0, 0, sourceRenderTexture.width, sourceRenderTexture.height), 0, 0);
		tempTexture.Apply();

		// Restore previous active render texture
		RenderTexture.active = previousActive;

		Color result;

		if (useAverageColor)
		{
			// Calculate average color manually
			result = GetAverageColor(tempTexture);
		}
		else
		{
			// Just use center pixel
			result = tempTexture.GetPixel(sourceRenderTexture.width / 2, sourceRenderTexture.height / 2);
		}

		return result;
	}

	/// <summary>
	/// Calculate average color of a texture manually
	/// </summary>
	private Color GetAverageColor(Texture2D texture)
	{
		// This is an unweighted mean over every pixel, so one bright corner counts the same as any
		// other area of the same size.
		Color[] pixels = texture.GetPixels();

		float r = 0f, g = 0f, b = 0f, a = 0f;

		for (int i = 0; i < pixels.Length; i++)
		{
			r += pixels[i].r;
			g += pixels[i].g;
			b += pixels[i].b;
			a += pixels[i].a;
		}

		int count = pixels.Length;
		return new Color(r / count, g / count, b / count, a / count);
	}

	/// <summary>
	/// Apply saturation and brightness processing to the color
	/// </summary>
	private Color ApplyColorProcessing(Color color)
	{
		// Apply saturation
		if (saturationMultiplier != 1f)
		{
			// Convert to grayscale and lerp back to adjust saturation
			float luminance = color.grayscale;
			// A multiplier of 0 gives pure grey at the same luminance; 1 skips this step and
			// leaves the colour unchanged.
			color = Color.Lerp(new Color(luminance, luminance, luminance, color.a), color, saturationMultiplier);
		}
		Color.RGBToHSV(color, out float H, out float S, out float V);
		// Hue and saturation are kept and only the value is remapped. For example, V=0.5 with the
		// default curve and maxBrightness 0.8 gives 0.4.
		color = Color.HSVToRGB(H, S, brightnessCurve.Evaluate(V) * maxBrightness);
		// A black input stays black even if the curve maps 0 to a value above 0.
		if (V == 0)
			color = Color.black;
		// Clamp the result
		color.r = Mathf.Clamp01(color.r);
		color.g = Mathf.Clamp01(color.g);
		color.b = Mathf.Clamp01(color.b);
		color.a = Mathf.Clamp01(color.a);

		return color;
	}

	void OnDestroy()
	{
		// Clean up temp texture
		if (tempTexture != null)
		{
			// A texture created at runtime is not freed with the component, so it is destroyed
			// here.
			DestroyImmediate(tempTexture);
		}
	}

	// Editor helper - update the update interval to be non-negative
	void OnValidate()
	{
		updateInterval = Mathf.Max(0f, updateInterval);
	}
}
