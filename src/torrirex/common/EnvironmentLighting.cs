using UnityEngine;

namespace torrirex.common
{
    // A simple script that sets environment light settings
    [ExecuteInEditMode]
    public class EnvironmentLighting : MonoBehaviour
    {
        // Ambient light color
        [SerializeField]
        private Color _ambientColor = Color.grey;
        public Color AmbientColor { get => _ambientColor; set { _ambientColor = value; OnValidate(); } }

        // Sun light source
        [SerializeField]
        private Light _sunSource;
        public Light SunSource { get => _sunSource; set { _sunSource = value; OnValidate(); } }

        // Apply settings on enable...
        private void OnEnable()
        {
            OnValidate();
        }

        // ...and on any change
        private void OnValidate()
        {
            // Writes global RenderSettings, so the last enabled instance or inspector edit wins
            // across the scene.
            RenderSettings.ambientLight = _ambientColor;
            RenderSettings.sun = _sunSource;
        }
    }
}
