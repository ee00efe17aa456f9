// Stand-in for Obi's ObiSolver: particle buffers the code reads and writes (no simulation runs).
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    /// <summary>A growable particle buffer with Obi's <c>count</c> and indexer.</summary>
    public class ObiNativeList<T>
    {
        readonly List<T> items = new List<T>();

        public int count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item) => items.Add(item);

        public void Clear() => items.Clear();

        internal bool Remove(T item) => items.Remove(item);
    }

    /// <summary>A per-renderer-type render system that a solver keeps.</summary>
    public interface IRenderSystem<T>
    {
    }

    /// <summary>
    /// Holds the particles of its actors in solver space; its transform places them in the world.
    /// A scene adds particles with <see cref="AddParticle"/> or through an <see cref="ObiEmitter"/>.
    /// There is no physics: positions change only when someone writes them.
    /// </summary>
    public class ObiSolver : MonoBehaviour
    {
        public enum BackendType
        {
            Compute,
            Burst,
        }

        public BackendType backendType = BackendType.Burst;
        public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public Oni.SolverParameters parameters;

        public readonly ObiNativeList<Vector4> positions = new ObiNativeList<Vector4>();
        public readonly ObiNativeList<Vector4> principalRadii = new ObiNativeList<Vector4>();
        public readonly ObiNativeList<Vector4> externalForces = new ObiNativeList<Vector4>();
        /// <summary>Per particle: x smoothing radius, y polarity, z viscosity, w pressure.</summary>
        public readonly ObiNativeList<Vector4> fluidMaterials = new ObiNativeList<Vector4>();
        public readonly ObiNativeList<Color> colors = new ObiNativeList<Color>();
        /// <summary>Solver indices of the live particles.</summary>
        public readonly ObiNativeList<int> activeParticles = new ObiNativeList<int>();

        readonly Stack<int> freeIndices = new Stack<int>();
        ObiSoftbodyRenderSystem softbodyRenderSystem;

        public int activeParticleCount => activeParticles.count;

        /// <summary>
        /// Adds a live particle at <paramref name="position"/> (solver space; z is dropped in 2D
        /// mode) with the given radius and returns its solver index. Freed slots are reused.
        /// </summary>
        public int AddParticle(Vector3 position, float radius)
        {
            if (parameters.mode == Oni.SolverParameters.Mode.Mode2D)
            {
                position.z = 0f;
            }

            int index;
            if (freeIndices.Count > 0)
            {
                index = freeIndices.Pop();
            }
            else
            {
                index = positions.count;
                positions.Add(default);
                principalRadii.Add(default);
                externalForces.Add(default);
                fluidMaterials.Add(default);
                colors.Add(default);
            }

            positions[index] = position;
            principalRadii[index] = new Vector4(radius, radius, radius, 0f);
            externalForces[index] = Vector4.zero;
            fluidMaterials[index] = Vector4.zero;
            colors[index] = Color.white;
            activeParticles.Add(index);
            return index;
        }

        /// <summary>Deactivates a particle; its slot is reused by the next AddParticle.</summary>
        public void RemoveParticle(int index)
        {
            if (activeParticles.Remove(index))
            {
                externalForces[index] = Vector4.zero;
                freeIndices.Push(index);
            }
        }

        /// <summary>The render system for renderers of type <typeparamref name="T"/> (soft body skinners only), or null.</summary>
        public IRenderSystem<T> GetRenderSystem<T>()
        {
            return (softbodyRenderSystem ??= new ObiSoftbodyRenderSystem(this)) as IRenderSystem<T>;
        }
    }
}
