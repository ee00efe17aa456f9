// Stand-in for URP's render pass and renderer feature API (no URP renderer runs here): a host enqueues and records the passes.
using System.Collections.Generic;
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent
    {
        AfterRenderingOpaques = 300,
        BeforeRenderingTransparents = 450,
    }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; } = RenderPassEvent.AfterRenderingOpaques;

        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
        }
    }

    /// <summary>Per-frame data handed to a feature's AddRenderPasses.</summary>
    public struct RenderingData
    {
    }

    public class ScriptableRenderer
    {
        readonly List<ScriptableRenderPass> _passes = new List<ScriptableRenderPass>();

        /// <summary>Stand-in: the passes enqueued for this frame, in order.</summary>
        public IReadOnlyList<ScriptableRenderPass> enqueuedPasses => _passes;

        public void EnqueuePass(ScriptableRenderPass pass) => _passes.Add(pass);
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public abstract void Create();

        public abstract void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData);

        // No host disposes features here; kept so a feature's override compiles.
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>The camera's frame data: the camera and the description of its target.</summary>
    public class UniversalCameraData : ContextItem
    {
        public Camera camera;
        public RenderTextureDescriptor cameraTargetDescriptor;
    }
}
