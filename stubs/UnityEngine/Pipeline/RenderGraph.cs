// Stand-in for Unity's RenderGraph (no Unity renderer runs here): passes are kept as recorded and their render functions run on Execute.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>Base of the per-frame data objects a ContextContainer holds.</summary>
    public abstract class ContextItem
    {
    }

    /// <summary>Holds one frame data object per type.</summary>
    public class ContextContainer
    {
        readonly Dictionary<Type, ContextItem> _items = new Dictionary<Type, ContextItem>();

        /// <summary>Creates (or replaces) the frame data of type T and returns it for the host to fill.</summary>
        public T Create<T>() where T : ContextItem, new()
        {
            var item = new T();
            _items[typeof(T)] = item;
            return item;
        }

        public T Get<T>() where T : ContextItem, new()
        {
            if (_items.TryGetValue(typeof(T), out var item))
            {
                return (T)item;
            }
            throw new InvalidOperationException(typeof(T).Name + " was not created in this ContextContainer.");
        }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    public class UnsafeGraphContext
    {
        public UnsafeCommandBuffer cmd { get; internal set; }
    }

    public interface IUnsafeRenderGraphBuilder : IDisposable
    {
        void AllowPassCulling(bool value);

        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc) where PassData : class, new();
    }

    public class RenderGraph
    {
        readonly List<Pass> _passes = new List<Pass>();

        /// <summary>Stand-in: the buffer the last Execute recorded every pass's commands into.</summary>
        public CommandBuffer commandBuffer { get; } = new CommandBuffer();

        public IUnsafeRenderGraphBuilder AddUnsafePass<TPassData>(string passName, out TPassData passData)
            where TPassData : class, new()
        {
            passData = new TPassData();
            var pass = new Pass(passData);
            _passes.Add(pass);
            return pass;
        }

        /// <summary>
        /// Stand-in for the host: runs the render function of every pass recorded since the last
        /// Execute, in recording order, into <see cref="commandBuffer"/>, then forgets the passes.
        /// </summary>
        public void Execute()
        {
            commandBuffer.Clear();
            var context = new UnsafeGraphContext { cmd = new UnsafeCommandBuffer(commandBuffer) };
            var passes = _passes.ToArray();
            _passes.Clear();
            foreach (var pass in passes)
            {
                pass.run?.Invoke(context);
            }
        }

        sealed class Pass : IUnsafeRenderGraphBuilder
        {
            readonly object _data;

            public Pass(object data)
            {
                _data = data;
            }

            public Action<UnsafeGraphContext> run { get; private set; }

            // Every pass runs: the stand-in graph tracks no resources that culling could go by.
            public void AllowPassCulling(bool value)
            {
            }

            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, UnsafeGraphContext> renderFunc) where PassData : class, new()
                => run = context => renderFunc((PassData)_data, context);

            public void Dispose()
            {
            }
        }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule.NativeRenderPassCompiler
{
    // The project imports this namespace; nothing in it is called.
    internal static class NamespaceMarker
    {
    }
}
