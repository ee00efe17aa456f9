// Stand-in for Obi's actors (ObiActor, ObiEmitter, ObiEmitterShapeCube, ObiSoftbody): they own particles in their solver.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    /// <summary>An object made of particles in the <see cref="ObiSolver"/> found in its parents.</summary>
    public class ObiActor : MonoBehaviour
    {
        ObiSolver m_Solver;

        /// <summary>Solver indices of this actor's live particles.</summary>
        public readonly ObiNativeList<int> solverIndices = new ObiNativeList<int>();

        public ObiSolver solver
        {
            get
            {
                if (m_Solver == null)
                {
                    m_Solver = GetComponentInParent<ObiSolver>();
                }

                return m_Solver;
            }
        }

        public virtual bool isLoaded => solver != null;

        public int activeParticleCount => solverIndices.count;
    }

    /// <summary>A soft body actor; its shape lives in the solver.</summary>
    public class ObiSoftbody : ObiActor
    {
    }

    /// <summary>
    /// Emits fluid particles into its solver each frame in Update. Particles sit on a grid of the
    /// blueprint's spacing over the registered shapes (the emitter's origin without one).
    /// BURST fills every grid point whenever the emitter has no live particle; STREAM emits while
    /// speed &gt; 0, speed / spacing particles per second, cycling through the points. The
    /// blueprint's capacity bounds the live particles.
    /// </summary>
    public class ObiEmitter : ObiActor
    {
        public enum EmissionMethod
        {
            STREAM,
            BURST,
        }

        public ObiFluidEmitterBlueprint emitterBlueprint;
        public ObiCollisionMaterial collisionMaterial;
        public EmissionMethod emissionMethod = EmissionMethod.STREAM;
        public float speed = 0.25f;
        public float inheritVelocity;

        readonly List<ObiEmitterShapeCube> shapes = new List<ObiEmitterShapeCube>();
        readonly List<(ObiEmitterShapeCube shape, Vector3 local)> distribution = new List<(ObiEmitterShapeCube, Vector3)>();
        float unemitted;
        int nextPoint;

        public override bool isLoaded => solver != null && emitterBlueprint != null;

        /// <summary>Distance between emitted particles, from the blueprint's resolution (1 / spacing^d = resolution · 10^d).</summary>
        float Spacing
        {
            get
            {
                if (emitterBlueprint == null || emitterBlueprint.resolution <= 0f)
                {
                    return 0.1f;
                }

                float dimensions = solver != null && solver.parameters.mode == Oni.SolverParameters.Mode.Mode2D ? 2f : 3f;
                return Mathf.Pow(1f / emitterBlueprint.resolution, 1f / dimensions) * 0.1f;
            }
        }

        internal void AddShape(ObiEmitterShapeCube shape)
        {
            if (!shapes.Contains(shape))
            {
                shapes.Add(shape);
                distribution.Clear();
            }
        }

        internal void RemoveShape(ObiEmitterShapeCube shape)
        {
            if (shapes.Remove(shape))
            {
                distribution.Clear();
            }
        }

        /// <summary>Rebuilds the emission points from the shapes' current sizes.</summary>
        public void UpdateEmitter()
        {
            distribution.Clear();
            nextPoint = 0;
            float spacing = Spacing;
            bool flat = solver != null && solver.parameters.mode == Oni.SolverParameters.Mode.Mode2D;
            foreach (var shape in shapes)
            {
                if (shape == null)
                {
                    continue;
                }

                Vector3 size = shape.size;
                int nx = 2 * Mathf.FloorToInt(size.x / spacing * 0.5f) + 1;
                int ny = 2 * Mathf.FloorToInt(size.y / spacing * 0.5f) + 1;
                int nz = flat ? 1 : Mathf.Max(1, Mathf.CeilToInt(size.z / spacing) + 1);
                for (int z = 0; z < nz; z++)
                {
                    float pz = nz > 1 ? -size.z * 0.5f + size.z * z / (nz - 1) : 0f;
                    for (int y = 0; y < ny; y++)
                    {
                        for (int x = 0; x < nx; x++)
                        {
                            distribution.Add((shape, new Vector3((x - (nx - 1) * 0.5f) * spacing, (y - (ny - 1) * 0.5f) * spacing, pz)));
                        }
                    }
                }
            }

            if (distribution.Count == 0)
            {
                distribution.Add((null, Vector3.zero));
            }
        }

        /// <summary>Removes every live particle of this emitter from the solver.</summary>
        public void KillAll()
        {
            if (solver != null)
            {
                for (int i = 0; i < solverIndices.count; i++)
                {
                    solver.RemoveParticle(solverIndices[i]);
                }
            }

            solverIndices.Clear();
            unemitted = 0f;
            nextPoint = 0;
        }

        void Update()
        {
            if (!isLoaded)
            {
                return;
            }

            if (distribution.Count == 0)
            {
                UpdateEmitter();
            }

            if (emissionMethod == EmissionMethod.BURST)
            {
                if (activeParticleCount == 0)
                {
                    for (int i = 0; i < distribution.Count && Emit(i); i++)
                    {
                    }
                }

                return;
            }

            if (speed <= 0f)
            {
                unemitted = 0f;
                return;
            }

            unemitted += speed * Time.deltaTime / Spacing;
            while (unemitted >= 1f)
            {
                if (!Emit(nextPoint))
                {
                    unemitted = 0f;
                    break;
                }

                nextPoint = (nextPoint + 1) % distribution.Count;
                unemitted -= 1f;
            }
        }

        bool Emit(int point)
        {
            if (activeParticleCount >= emitterBlueprint.capacity)
            {
                return false;
            }

            var (shape, local) = distribution[point];
            Vector3 world = shape != null ? shape.transform.TransformPoint(local) : transform.position;
            float spacing = Spacing;
            int index = solver.AddParticle(solver.transform.InverseTransformPoint(world), spacing * 0.5f);
            solver.colors[index] = shape != null ? shape.color : Color.white;
            solver.fluidMaterials[index] = new Vector4(spacing * emitterBlueprint.smoothing, emitterBlueprint.polarity, emitterBlueprint.viscosity, emitterBlueprint.pressure);
            solverIndices.Add(index);
            return true;
        }

    }

    /// <summary>A box of emission points (size in its local space) feeding its <see cref="Emitter"/>.</summary>
    public class ObiEmitterShapeCube : MonoBehaviour
    {
        public Vector3 size = Vector3.one * 0.25f;
        public Color color = Color.white;

        [SerializeField]
        ObiEmitter emitter;

        public ObiEmitter Emitter
        {
            get => emitter;
            set
            {
                if (emitter != null)
                {
                    emitter.RemoveShape(this);
                }

                emitter = value;
                if (emitter != null && isActiveAndEnabled)
                {
                    emitter.AddShape(this);
                }
            }
        }

        void OnEnable()
        {
            if (emitter == null)
            {
                emitter = GetComponentInParent<ObiEmitter>();
            }

            if (emitter != null)
            {
                emitter.AddShape(this);
            }
        }

        void OnDisable()
        {
            if (emitter != null)
            {
                emitter.RemoveShape(this);
            }
        }
    }
}
