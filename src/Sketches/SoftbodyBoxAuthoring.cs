using torrirex.common;
using UnityEngine;

namespace Sketches
{
    /// <summary>
    /// Authoring hub for a pinned Obi soft-body box. Rebuilding is editor-only.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public sealed class SoftbodyBoxAuthoring : MonoBehaviour
    {
        [SerializeField, Min(0.01f)] private float width = 1.5f;
        [SerializeField, Min(0.01f)] private float height = 1.5f;
        [SerializeField, Min(0.01f)] private float depth = 1.5f;
        [SerializeField] private bool roundEdges;
        [SerializeField, Min(0f)] private float cornerRadius = 0.08f;

        /// <summary>Arc subdivisions per edge/corner fillet. Higher = smoother, denser mesh.</summary>
        [Tooltip("Arc subdivisions per edge/corner fillet. Higher = smoother, denser mesh.")]
        [SerializeField, Range(1, 8)] private int roundSegments = 3;

        [SerializeField] private Mesh meshAsset;
        [SerializeField] private Obi.ObiSoftbodySurfaceBlueprint blueprint;

        /// <summary>How Obi distributes particles over the mesh surface.</summary>
        [Tooltip("How Obi distributes particles over the mesh surface.")]
        [SerializeField]
        private Obi.ObiSoftbodySurfaceBlueprint.SurfaceSamplingMode surfaceSampling =
            Obi.ObiSoftbodySurfaceBlueprint.SurfaceSamplingMode.Voxels;

        /// <summary>Voxel resolution used for surface particles.</summary>
        [Tooltip("Voxel resolution used for surface particles.")]
        [SerializeField, Range(2, 128)] private int surfaceResolution = 8;

        /// <summary>Voxel resolution used for volume particles when volume sampling is enabled.</summary>
        [Tooltip("Voxel resolution used for volume particles when volume sampling is enabled.")]
        [SerializeField, Range(2, 128)] private int volumeResolution = 16;

        /// <summary>How Obi distributes particles inside the mesh volume.</summary>
        [Tooltip("How Obi distributes particles inside the mesh volume.")]
        [SerializeField]
        private Obi.ObiSoftbodySurfaceBlueprint.VolumeSamplingMode volumeSampling;

        /// <summary>Voxel resolution used by Obi to analyze shape and build constraints.</summary>
        [Tooltip("Voxel resolution used by Obi to analyze shape and build constraints.")]
        [SerializeField, Range(2, 128)] private int shapeResolution = 24;

        /// <summary>Also push the rebuilt mesh onto MeshFilter / SkinnedMeshRenderer / MeshCollider / SoftbodyMeshColliderBaker.</summary>
        [Tooltip("Also push the rebuilt mesh onto MeshFilter / SkinnedMeshRenderer / MeshCollider / SoftbodyMeshColliderBaker.")]
        [SerializeField] private bool assignToRenderers = true;

        /// <summary>Give particles along the selected local face zero inverse mass so the box stays anchored.</summary>
        [Tooltip("Give particles along the selected local face zero inverse mass so the box stays anchored.")]
        [SerializeField] private bool pinBase = true;

        /// <summary>Thickness of the pinned band as a fraction of the selected axis.</summary>
        [Tooltip("Thickness of the pinned band as a fraction of the selected axis.")]
        [SerializeField, Range(0.001f, 0.25f)] private float pinnedBaseFraction = 0.05f;

        [SerializeField] private BaseFace baseFace = BaseFace.NegativeY;

        private enum BaseFace
        {
            NegativeY = 0,
            NegativeZ = 1,
        }

        /// <summary>
        /// Setters keep the same 0.01 floor as the [Min] attributes, which only guard Inspector
        /// edits.
        /// </summary>
        public float Width { get => width; set => width = Mathf.Max(0.01f, value); }
        public float Height { get => height; set => height = Mathf.Max(0.01f, value); }
        public float Depth { get => depth; set => depth = Mathf.Max(0.01f, value); }

        /// <summary>
        /// Editor-only rebuild; in a player it only logs a warning.
        /// </summary>
        public void Rebuild()
        {
            // In a player build this only logs a warning and changes nothing.
            Debug.LogWarning("SoftbodyBoxAuthoring.Rebuild is editor-only.", this);
        }

        private int PinBaseParticles(Obi.ObiSoftbodySurfaceBlueprint targetBlueprint)
        {
            // A blueprint lacking any of these arrays pins nothing and returns 0.
            if (targetBlueprint.positions == null || targetBlueprint.invMasses == null || targetBlueprint.invRotationalMasses == null)
                return 0;

            // Vector index 1 is Y and 2 is Z.
            int axis = baseFace == BaseFace.NegativeZ ? 2 : 1;
            float span = baseFace == BaseFace.NegativeZ ? depth : height;
            // Only active particles are scanned. With none, both loops are skipped and 0 is
            // returned.
            float minAxis = float.PositiveInfinity;
            for (int i = 0; i < targetBlueprint.activeParticleCount; i++)
                minAxis = Mathf.Min(minAxis, targetBlueprint.positions[i][axis]);

            // The band is measured from the lowest particle, using the authored size rather than
            // the particles' extent. Example: height 1.5 with fraction 0.05 pins everything within
            // 0.075 of the lowest particle.
            float pinAxisThreshold = minAxis + span * pinnedBaseFraction;
            int pinned = 0;
            for (int i = 0; i < targetBlueprint.activeParticleCount; i++)
            {
                // Particles exactly on the threshold are pinned too.
                if (targetBlueprint.positions[i][axis] > pinAxisThreshold)
                    continue;

                // Zero inverse mass and zero inverse rotational mass make the solver treat the
                // particle as immovable.
                targetBlueprint.invMasses[i] = 0f;
                targetBlueprint.invRotationalMasses[i] = 0f;
                pinned++;
            }
            return pinned;
        }

        private string BaseFaceLabel => baseFace == BaseFace.NegativeZ ? "-Z" : "-Y";

        /// <summary>
        /// A solid box with no UVs named "CubeMesh". The default corner radius of 0 gives sharp
        /// edges.
        /// </summary>
        public static void WriteBoxMesh(Mesh mesh, float width, float height, float depth, float cornerRadius = 0f, int roundSegments = 3)
        {
            RoundedBoxGeometry.WriteSolidBox(
                mesh,
                width,
                height,
                depth,
                cornerRadius,
                roundSegments,
                RoundedBoxGeometry.SolidUvMode.None,
                "CubeMesh");
        }
    }
}
