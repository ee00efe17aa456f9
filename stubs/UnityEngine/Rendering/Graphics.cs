// Stand-in for Unity's Graphics, GL, Gizmos, GUI and Profiler: no GPU or editor here; a blit copies pixels, the rest hold a flag or do nothing.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);

        /// <summary>No shader runs here: the source goes to the material's _MainTex and its pixels are copied as a plain blit.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mat != null) mat.mainTexture = source;
            Copy(source, dest);
        }

        /// <summary>Fills dest with the source sampled at each destination texel centre (resampled to dest's size, edges clamped). A null dest is the screen: nothing kept.</summary>
        static void Copy(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            if (!dest.IsCreated()) dest.Create();
            int w = dest.width, h = dest.height;
            var result = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    result[y * w + x] = source.StandInSample((x + 0.5f) / w, (y + 0.5f) / h);
            Array.Copy(result, dest.StandInPixels, result.Length);
        }
    }

    public static class GL
    {
        static GL()
        {
            StandIn.Resetting += () => wireframe = false;
        }

        public static bool wireframe { get; set; }
    }

    /// <summary>Editor drawing: nothing is drawn or recorded.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn.</summary>
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
    }
}

namespace UnityEngine.Profiling
{
    // Invoker imports this namespace; nothing in it is called.
    public static class Profiler
    {
    }
}
