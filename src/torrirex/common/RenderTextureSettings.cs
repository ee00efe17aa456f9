/*
 * Serializable description of a RenderTexture that can build one and decide whether an existing
 * one still matches. Normalize clamps the fields before NeedsRecreate and Create read them, so
 * comparisons use the same values a new texture would get. Ensure ties these together: a matching
 * texture is returned, and created again if its hardware resource is missing. A mismatched texture
 * is passed to the caller's release callback and replaced with a new one.
 */
using System;
using UnityEngine;

namespace torrirex.common
{
    [Serializable]
    public class RenderTextureSettings
    {
        [Tooltip("Width of the generated RenderTexture.")]
        public int width = 1920;

        [Tooltip("Height of the generated RenderTexture.")]
        public int height = 1080;

        [Tooltip("Depth buffer bits. Use 0 for blit-only textures and 24 for camera targets.")]
        public int depthBufferBits = 24;

        [Tooltip("Color format of the generated RenderTexture.")]
        public RenderTextureFormat colorFormat = RenderTextureFormat.ARGB32;

        public FilterMode filterMode = FilterMode.Point;
        public TextureWrapMode wrapMode = TextureWrapMode.Clamp;

        public void Normalize()
        {
            width = Mathf.Max(1, width);
            height = Mathf.Max(1, height);
            // Depth snaps down to 24, 16 or 0: for example 32 becomes 24, 20 becomes 16, and 8
            // becomes 0.
            depthBufferBits = depthBufferBits >= 24 ? 24 : depthBufferBits >= 16 ? 16 : 0;
        }

        public bool NeedsRecreate(RenderTexture rt)
        {
            // Normalize writes back into the fields, so checking a texture also rewrites invalid
            // settings in place.
            Normalize();

            // A null texture always needs recreating; otherwise any single differing property
            // triggers it.
            return rt == null ||
                rt.width != width ||
                rt.height != height ||
                rt.depth != depthBufferBits ||
                rt.format != colorFormat ||
                rt.filterMode != filterMode ||
                rt.wrapMode != wrapMode;
        }

        public RenderTexture Create(string name)
        {
            Normalize();

            RenderTexture renderTexture = new RenderTexture(width, height, depthBufferBits, colorFormat)
            {
                name = string.IsNullOrEmpty(name) ? "Auto RenderTexture" : name
            };
            renderTexture.filterMode = filterMode;
            renderTexture.wrapMode = wrapMode;
            // DontSave keeps the texture out of scene saving, so whoever receives it is
            // responsible for releasing it.
            renderTexture.hideFlags = HideFlags.DontSave;
            renderTexture.Create();

            return renderTexture;
        }

        public RenderTexture Ensure(RenderTexture rt, string name, Action<RenderTexture> release)
        {
            if(!NeedsRecreate(rt))
            {
                // A matching texture whose hardware resource is not created is created again
                // rather than replaced.
                if(!rt.IsCreated())
                {
                    rt.Create();
                }

                return rt;
            }

            if(rt != null && release != null)
            {
                // With a null callback, the old texture is dropped without being released.
                release(rt);
            }

            return Create(name);
        }
    }
}
