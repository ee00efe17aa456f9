// Stand-in for Unity's Light and RenderSettings: no lighting is computed, they hold the values the code sets.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>The scene's lighting settings; back to the defaults when the engine resets.</summary>
    public static class RenderSettings
    {
        static readonly Color DefaultAmbient = new Color(0.212f, 0.227f, 0.259f, 1f);

        static RenderSettings()
        {
            StandIn.Resetting += () =>
            {
                ambientMode = AmbientMode.Skybox;
                ambientLight = DefaultAmbient;
                sun = null;
            };
        }

        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = DefaultAmbient;
        public static Light sun { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Flat }
}
