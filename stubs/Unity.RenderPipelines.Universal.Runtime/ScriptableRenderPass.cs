// Stand-in for URP's render pass and renderer feature API (no URP renderer runs here): the features handed to StandIn run for every camera rendered.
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
        // The pipeline's part of the host: StandIn.SetRendererFeatures creates the features, and
        // each camera it renders gets a fresh renderer, the features' passes, its frame data, and
        // the passes recorded into StandIn.RenderGraph and executed.
        static ScriptableRendererFeature()
        {
            StandIn.createRendererFeature = feature => ((ScriptableRendererFeature)feature).Create();
            StandIn.renderWithFeatures = RenderCamera;
        }

        static void RenderCamera(Camera camera, IReadOnlyList<ScriptableObject> features)
        {
            var renderer = new ScriptableRenderer();
            var renderingData = new RenderingData();
            foreach (ScriptableRendererFeature feature in features) feature.AddRenderPasses(renderer, ref renderingData);
            var frameData = new ContextContainer();
            var cameraData = frameData.Create<UniversalCameraData>();
            cameraData.camera = camera;
            var target = camera.targetTexture;
            cameraData.cameraTargetDescriptor = target != null
                ? new RenderTextureDescriptor(target.width, target.height)
                : new RenderTextureDescriptor(camera.pixelWidth, camera.pixelHeight);
            foreach (var pass in renderer.enqueuedPasses) pass.RecordRenderGraph(StandIn.RenderGraph, frameData);
            StandIn.RenderGraph.Execute();
        }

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
