/*
 * Supplies RefractiveVolume with a mesh taken from the soft body skinner. In play mode it asks the
 * solver's render system for the skinner's render mesh and matrix. In edit mode, or when that path
 * yields no usable mesh, it falls back to the skinner's source mesh or the sibling
 * SkinnedMeshRenderer's shared mesh, placed with the skinner's transform. RefractiveVolume finds
 * it through GetComponent and tries it before its own sources, so a false return lets the volume
 * fall through to them.
 */
using UnityEngine;
using Obi;

namespace torrirex.common
{
    /// <summary>
    /// Supplies a live deforming mesh for <see cref="RefractiveVolume"/> using the Obi soft body
    /// render mesh. Pair this with <see cref="ObiSoftbodySkinner"/> on the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RefractiveVolume))]
    public class ObiSoftbodyRefractiveSource : MonoBehaviour, IRefractiveMeshSource
    {
        /// <summary>
        /// Filled from the same GameObject on Reset and OnEnable when left unassigned; while it is
        /// null, TryGetRefractiveMesh reports no mesh.
        /// </summary>
        [SerializeField]
        private ObiSoftbodySkinner skinner;

        private void Reset()
        {
            skinner = GetComponent<ObiSoftbodySkinner>();
        }

        private void OnEnable()
        {
            if (skinner == null)
            {
                skinner = GetComponent<ObiSoftbodySkinner>();
            }
        }

        public bool TryGetRefractiveMesh(out Mesh mesh, out Matrix4x4 localToWorld)
        {
            // Outputs are set before any early return, so a failed call hands back a null mesh
            // with the identity matrix.
            mesh = null;
            localToWorld = Matrix4x4.identity;

            if (skinner == null)
            {
                return false;
            }

            // Edit mode skips the solver path entirely and uses the undeformed mesh.
            if (!Application.isPlaying)
            {
                return TryGetStaticMesh(out mesh, out localToWorld);
            }

            ObiSoftbody softbody = skinner.softbody;
            // The render system is reached through the soft body's solver, so an unloaded soft
            // body or one without a solver goes straight to the fallback.
            if (softbody != null && softbody.isLoaded && softbody.solver != null)
            {
                if (softbody.solver.GetRenderSystem<ObiSoftbodySkinner>() is
                    ObiSoftbodyRenderSystem renderSystem)
                {
                    // A render mesh with no vertices counts as a miss, the same rule
                    // RefractiveVolume applies to its own sources.
                    if (renderSystem.TryGetRenderMesh(skinner, out mesh, out localToWorld) &&
                        mesh != null && mesh.vertexCount > 0)
                    {
                        return true;
                    }
                }
            }

            // Fallback: source-mesh in skinner-local space (no solver-space deformation).
            return TryGetStaticMesh(out mesh, out localToWorld);
        }

        private bool TryGetStaticMesh(out Mesh mesh, out Matrix4x4 localToWorld)
        {
            mesh = skinner.sourceMesh;
            if (mesh == null || mesh.vertexCount == 0)
            {
                // Looks for the SkinnedMeshRenderer on the skinner's GameObject, which may differ
                // from this one.
                SkinnedMeshRenderer skinned = skinner.GetComponent<SkinnedMeshRenderer>();
                mesh = skinned != null ? skinned.sharedMesh : null;
            }

            // The matrix is set even when no mesh was found; only the return value signals
            // success.
            localToWorld = skinner.transform.localToWorldMatrix;
            return mesh != null && mesh.vertexCount > 0;
        }
    }
}
