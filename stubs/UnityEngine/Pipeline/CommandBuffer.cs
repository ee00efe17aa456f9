// Stand-in for Unity's CommandBuffer and its helpers (no Unity renderer runs here): it records the commands asked of it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CubemapFace
    {
        Unknown = -1,
    }
}

namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        /// <summary>One recorded call: the method's name and its arguments as passed.</summary>
        public sealed record Command(string name, params object[] args)
        {
            public override string ToString() => name + "(" + string.Join(", ", args) + ")";
        }

        /// <summary>Every command recorded since the last Clear, in order (stand-in: what a run reads).</summary>
        public readonly List<Command> commands = new List<Command>();

        public void Clear() => commands.Clear();

        internal void Record(string commandName, params object[] args) => commands.Add(new Command(commandName, args));

        public void SetRenderTarget(RTHandle color, int mipLevel, CubemapFace cubemapFace, int depthSlice)
            => Record(nameof(SetRenderTarget), color, mipLevel, cubemapFace, depthSlice);

        public void SetRenderTarget(RTHandle color, RTHandle depth, int mipLevel, CubemapFace cubemapFace, int depthSlice)
            => Record(nameof(SetRenderTarget), color, depth, mipLevel, cubemapFace, depthSlice);

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
            => Record(nameof(ClearRenderTarget), clearDepth, clearColor, backgroundColor);

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
            => Record(nameof(DrawMesh), mesh, matrix, material, submeshIndex, shaderPass, properties);

        public void SetGlobalFloat(int nameID, float value)
            => Record(nameof(SetGlobalFloat), nameID, value);

        public void SetGlobalTexture(int nameID, RTHandle value)
            => Record(nameof(SetGlobalTexture), nameID, value);
    }

    public class ProfilingSampler
    {
        public ProfilingSampler(string name) => this.name = name;

        public string name { get; }
    }

    /// <summary>Marks a sampled region in the buffer: records BeginSample and EndSample with the sampler's name.</summary>
    public struct ProfilingScope : System.IDisposable
    {
        readonly CommandBuffer _cmd;
        readonly string _name;

        public ProfilingScope(CommandBuffer cmd, ProfilingSampler sampler)
        {
            _cmd = sampler != null ? cmd : null;
            _name = sampler?.name;
            _cmd?.Record("BeginSample", _name);
        }

        public void Dispose() => _cmd?.Record("EndSample", _name);
    }

    public static class Blitter
    {
        /// <summary>Records a blit of source into destination through the material's pass.</summary>
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination, Material material, int pass)
            => cmd.Record(nameof(BlitCameraTexture), source, destination, material, pass);
    }

    /// <summary>The command buffer a render graph hands to an unsafe pass.</summary>
    public class UnsafeCommandBuffer
    {
        internal readonly CommandBuffer native;

        internal UnsafeCommandBuffer(CommandBuffer native) => this.native = native;
    }

    public static class CommandBufferHelpers
    {
        public static CommandBuffer GetNativeCommandBuffer(UnsafeCommandBuffer baseBuffer) => baseBuffer.native;
    }
}
