// Stand-in for Obi's assets: fluid emitter blueprint, collision material, soft body surface blueprint.
using UnityEngine;

namespace Obi
{
    /// <summary>Fluid settings an emitter gives the particles it emits.</summary>
    public class ObiFluidEmitterBlueprint : ScriptableObject
    {
        public uint capacity = 1000;
        /// <summary>Particles per unit length, area or volume; spacing = (1 / resolution)^(1/d) / 10.</summary>
        public float resolution = 1f;
        public float restDensity = 1000f;
        public float miscibility;
        public Vector4 userData;

        public float smoothing = 2f;
        public float pressure = 1f;
        public float viscosity = 0.05f;
        public float polarity = 1f;

        public float vorticity;
        public float vorticityDiffusion;
        public float buoyancy = -1f;
        public float atmosphericDrag;
        public float atmosphericPressure;
        public float baroclinity;
        public float baroclinityDiffusion;
    }

    /// <summary>Contact settings shared by colliders and actors.</summary>
    public class ObiCollisionMaterial : ScriptableObject
    {
        public float dynamicFriction;
        public float staticFriction;
        public float stickiness;
        public float stickDistance;
        public Oni.MaterialCombineMode frictionCombine;
        public Oni.MaterialCombineMode stickinessCombine;
        public bool rollingContacts;
        public float rollingFriction;

        /// <summary>Pushes the values to the solvers; the stand-in has no solver-side copy to refresh.</summary>
        public void UpdateMaterial()
        {
        }
    }

    /// <summary>A soft body's particles sampled from a mesh surface (and optionally its volume).</summary>
    public class ObiSoftbodySurfaceBlueprint : ScriptableObject
    {
        public enum SurfaceSamplingMode
        {
            Voxels,
        }

        public enum VolumeSamplingMode
        {
            None,
        }

        public Vector3[] positions;
        public float[] invMasses;
        public float[] invRotationalMasses;
        public int activeParticleCount;
    }
}
