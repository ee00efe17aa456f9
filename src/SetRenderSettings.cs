/*
 * Applies its own ambient lighting mode and colour while enabled, saving the scene's values in
 * OnEnable and restoring them in OnDisable.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SetRenderSettings : MonoBehaviour
{
    public AmbientMode ambientMode;
    public Color ambientLight;

    AmbientMode _prevAmbientMode;
    Color _prevAmbientLight;

    void OnEnable()
    {
        // Saved before overwriting so OnDisable can put them back; an instance disabled out of
        // order restores values another one had set.
        _prevAmbientMode = RenderSettings.ambientMode;
        _prevAmbientLight = RenderSettings.ambientLight;

        RenderSettings.ambientMode = ambientMode;
        RenderSettings.ambientLight = ambientLight;
    }

    void OnDisable()
    {
        RenderSettings.ambientMode = _prevAmbientMode;
        RenderSettings.ambientLight = _prevAmbientLight;
    }

    void Update()
    {
        
    }
}
