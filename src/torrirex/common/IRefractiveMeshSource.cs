using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Supplies the mesh a <see cref="RefractiveVolume"/> draws into the thickness buffer, ahead of
    /// its own mesh fallbacks (e.g. a deforming soft body's render mesh).
    /// </summary>
    public interface IRefractiveMeshSource
    {
        /// <summary>
        /// The mesh to draw and its local-to-world matrix; false when no usable mesh is available,
        /// so the volume falls back to its own mesh.
        /// </summary>
        bool TryGetRefractiveMesh(out Mesh mesh, out Matrix4x4 localToWorld);
    }
}
