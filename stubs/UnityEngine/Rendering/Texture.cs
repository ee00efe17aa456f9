// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, Cubemap, Sprite and their formats): no GPU here, each texture holds its pixels in memory.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32, RGB24 }
    public enum RenderTextureFormat { ARGB32, Default }

    /// <summary>
    /// Base of every texture. Pixels are kept row by row from the bottom row (as GetPixels returns
    /// them), allocated on first use, transparent black until written.
    /// </summary>
    public class Texture : Object
    {
        int _width, _height;
        Color[] _pixels;

        public int width => _width;
        public int height => _height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal Color[] StandInPixels => _pixels ??= new Color[Math.Max(0, _width) * Math.Max(0, _height)];
        internal virtual bool StandInHasAlpha => true;

        internal void StandInResize(int w, int h)
        {
            _width = w; _height = h; _pixels = null;
        }

        internal void StandInDropPixels() => _pixels = null;

        internal void StandInWrite(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            if (!StandInHasAlpha) c.a = 1f;
            StandInPixels[y * _width + x] = c;
        }

        internal Color StandInTexel(int x, int y, bool clamp = false)
        {
            if (_width <= 0 || _height <= 0) return new Color(0f, 0f, 0f, 0f);
            x = Wrap(x, _width, clamp); y = Wrap(y, _height, clamp);
            return StandInPixels[y * _width + x];
        }

        int Wrap(int i, int n, bool clamp)
        {
            if (wrapMode == TextureWrapMode.Repeat && !clamp) return ((i % n) + n) % n;
            return Mathf.Clamp(i, 0, n - 1);
        }

        /// <summary>
        /// Samples at normalized (u, v): bilinear between the four nearest texel centres, or the
        /// nearest texel for Point; kept to the edge texels whatever the wrap mode.
        /// </summary>
        internal Color StandInSample(float u, float v)
        {
            float x = u * _width - 0.5f, y = v * _height - 0.5f;
            if (filterMode == FilterMode.Point) return StandInTexel((int)Math.Floor(x + 0.5f), (int)Math.Floor(y + 0.5f), true);
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(StandInTexel(x0, y0, true), StandInTexel(x0 + 1, y0, true), fx);
            Color top = Color.Lerp(StandInTexel(x0, y0 + 1, true), StandInTexel(x0 + 1, y0 + 1, true), fx);
            return Color.Lerp(bottom, top, fy);
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            StandInResize(width, height);
        }

        public TextureFormat format { get; private set; }
        internal override bool StandInHasAlpha => format != TextureFormat.RGB24;

        public void SetPixel(int x, int y, Color color) => StandInWrite(x, y, color);
        public Color GetPixel(int x, int y) => StandInTexel(x, y);

        public Color[] GetPixels() => (Color[])StandInPixels.Clone();
        public void SetPixels(Color[] colors)
        {
            var px = StandInPixels;
            if (colors == null || colors.Length < px.Length) throw new ArgumentException("SetPixels: array size does not match the texture");
            for (int i = 0; i < px.Length; i++) px[i] = colors[i];
            if (!StandInHasAlpha) for (int i = 0; i < px.Length; i++) px[i].a = 1f;
        }

        /// <summary>Pixels set here are already readable; there is no GPU copy to upload.</summary>
        public void Apply() { }

        /// <summary>Copies the rect of RenderTexture.active (bottom-left origin) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int rx = sx + x, ry = sy + y;
                    if (rx < 0 || ry < 0 || rx >= src.width || ry >= src.height) continue;
                    StandInWrite(destX + x, destY + y, src.StandInPixels[ry * src.width + rx]);
                }
        }
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { StandInResize(width, width); }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width;
            this.height = height;
            this.depthBufferBits = depthBufferBits;
            this.colorFormat = colorFormat;
        }

        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        // Set by the project's callers; nothing reads them back (no GPU allocates the texture).
        public int msaaSamples { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        bool _created;

        static RenderTexture()
        {
            StandIn.Resetting += () => s_Active = null;
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(new RenderTextureDescriptor(width, height, format, depth)) { }
        public RenderTexture(RenderTextureDescriptor desc)
        {
            StandInResize(desc.width, desc.height);
            depth = desc.depthBufferBits;
            format = desc.colorFormat;
            wrapMode = TextureWrapMode.Clamp;
        }

        /// <summary>The target ReadPixels reads from (null: the screen).</summary>
        public static RenderTexture active { get => s_Active; set => s_Active = value; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public bool Create() { _created = true; return true; }
        public bool IsCreated() => _created;
        /// <summary>Frees the contents: the pixels read as transparent black after the next Create.</summary>
        public void Release() { _created = false; StandInDropPixels(); }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is normalized within rect (0.5, 0.5 = centre), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            rect = rect,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            pixelsPerUnit = pixelsPerUnit,
            name = texture != null ? texture.name : "",
        };
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None, R16G16B16A16_SFloat }
}
