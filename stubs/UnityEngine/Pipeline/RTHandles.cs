// Stand-in for Unity's RTHandle system (no Unity renderer runs here): handles over plain RenderTextures.
namespace UnityEngine.Rendering
{
    public class RTHandle
    {
        internal RTHandle(RenderTexture rt, string name)
        {
            this.rt = rt;
            this.name = name;
        }

        public RenderTexture rt { get; private set; }

        public string name { get; }

        public void Release()
        {
            if (rt != null)
            {
                rt.Release();
                Object.DestroyImmediate(rt);
            }
            rt = null;
        }

        public override string ToString() => name;
    }

    public static class RTHandles
    {
        /// <summary>A handle over a new RenderTexture made from the descriptor, with the given sampling.</summary>
        public static RTHandle Alloc(
            ref RenderTextureDescriptor descriptor,
            FilterMode filterMode = FilterMode.Point,
            TextureWrapMode wrapMode = TextureWrapMode.Repeat,
            bool isShadowMap = false,
            int anisoLevel = 1,
            float mipMapBias = 0f,
            string name = "")
        {
            var rt = new RenderTexture(descriptor)
            {
                name = name,
                filterMode = filterMode,
                wrapMode = wrapMode,
            };
            rt.Create();
            return new RTHandle(rt, name);
        }
    }
}
