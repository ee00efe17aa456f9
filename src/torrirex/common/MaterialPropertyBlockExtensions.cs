/*
 * Writes one texture under both _BaseMap and _MainTex, the main-texture names used by Universal
 * Render Pipeline and built-in shaders, so one property block serves either kind.
 */
using UnityEngine;

namespace torrirex.common
{
    public static class MaterialPropertyBlockExtensions
    {
        private static readonly int BaseMapId = Shader.PropertyToID("_BaseMap");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        public static void SetCompatibleMainTexture(this MaterialPropertyBlock propertyBlock, Texture texture)
        {
            propertyBlock.SetTexture(BaseMapId, texture);
            propertyBlock.SetTexture(MainTexId, texture);
        }
    }
}
