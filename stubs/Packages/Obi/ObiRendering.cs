// Stand-in for Obi's rendering parts (fluid rendering pass and surface mesher, soft body skinner and render system).
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    /// <summary>Draw settings of a render batch.</summary>
    [System.Serializable]
    public struct RenderBatchParams
    {
        public bool receiveShadows;

        public RenderBatchParams(bool receiveShadows)
        {
            this.receiveShadows = receiveShadows;
        }
    }

    /// <summary>
    /// Settings of a fluid surface pass and the meshers drawn with it. <see cref="fluidMaterial"/>
    /// is the runtime material; <see cref="UpdateRenderers"/> makes it a copy of
    /// <see cref="customFluidMaterial"/> for the Custom material type.
    /// </summary>
    public class ObiFluidRenderingPass : MonoBehaviour
    {
        public enum MaterialType
        {
            Transparent,
            Custom,
        }

        public float voxelSize = 0.1f;
        public float isosurface = 0.05f;
        public uint descentIterations = 4;
        public float descentIsosurface = 0.1f;
        public float descentSpeed = 0.8f;
        public uint smoothingIterations = 2;
        public float smoothingIntensity = 1f;
        public float bevel = 1f;

        public MaterialType materialType;
        public Material customFluidMaterial;
        public Material customUnderwaterMaterial;
        public Cubemap reflectionCubemap;
        public float smoothness = 0.9f;
        public float metallic;
        public Color turbidity = Color.clear;
        public float thickness = 1f;
        public float indexOfRefraction = 1.33f;
        public Texture2D diffuseMap;
        public Color diffuseColor = Color.white;
        public Texture2D normalMap;
        public float normalMapIntensity = 1f;
        public Vector2 normalMapVelocityRange = new Vector2(10f, 0f);
        public float tiling = 1f;
        public Texture2D noiseMap;
        public float noiseMapIntensity = 0.1f;
        public float noiseMapTiling = 0.1f;
        public float advectTimescale = 1f;
        public float advectOffset = -0.5f;
        public Vector4 advectJump;
        public float triplanarBlend = 16f;
        public bool underwaterRendering;
        public RenderBatchParams renderParameters = new RenderBatchParams(true);
        public int layer;

        /// <summary>The material the surface is drawn with.</summary>
        public Material fluidMaterial;

        /// <summary>Meshers drawn with this pass (they add themselves).</summary>
        public readonly List<ObiFluidSurfaceMesher> renderers = new List<ObiFluidSurfaceMesher>();

        /// <summary>Rebuilds the runtime material after the settings changed.</summary>
        public void UpdateRenderers()
        {
            if (materialType == MaterialType.Custom && customFluidMaterial != null)
            {
                fluidMaterial = new Material(customFluidMaterial);
            }
        }
    }

    /// <summary>Builds a fluid surface for <see cref="actor"/>'s particles, drawn by <see cref="pass"/>.</summary>
    public class ObiFluidSurfaceMesher : MonoBehaviour
    {
        public ObiActor actor;

        [SerializeField]
        ObiFluidRenderingPass m_Pass;

        public ObiFluidRenderingPass pass
        {
            get => m_Pass;
            set
            {
                Unregister();
                m_Pass = value;
                Register();
            }
        }

        void OnEnable()
        {
            if (actor == null)
            {
                actor = GetComponent<ObiActor>();
            }

            Register();
        }

        void OnDisable() => Unregister();

        void Register()
        {
            if (m_Pass != null && isActiveAndEnabled && !m_Pass.renderers.Contains(this))
            {
                m_Pass.renderers.Add(this);
            }
        }

        void Unregister()
        {
            if (m_Pass != null)
            {
                m_Pass.renderers.Remove(this);
            }
        }
    }

    /// <summary>Deforms a mesh with a soft body's particles.</summary>
    public class ObiSoftbodySkinner : MonoBehaviour
    {
        public ObiSoftbody softbody;
        public Mesh sourceMesh;
    }

    /// <summary>
    /// Keeps each skinner's render mesh in solver space: the source mesh's vertices carried from
    /// the skinner's space into the solver's (no particles deform it here).
    /// </summary>
    public class ObiSoftbodyRenderSystem : IRenderSystem<ObiSoftbodySkinner>
    {
        readonly ObiSolver solver;
        readonly Dictionary<ObiSoftbodySkinner, Mesh> meshes = new Dictionary<ObiSoftbodySkinner, Mesh>();

        public ObiSoftbodyRenderSystem(ObiSolver solver)
        {
            this.solver = solver;
        }

        public bool TryGetRenderMesh(ObiSoftbodySkinner skinner, out Mesh mesh, out Matrix4x4 localToWorld)
        {
            mesh = null;
            localToWorld = solver.transform.localToWorldMatrix;
            if (skinner == null || skinner.sourceMesh == null)
            {
                return false;
            }

            if (!meshes.TryGetValue(skinner, out mesh) || mesh == null)
            {
                mesh = new Mesh();
                mesh.name = skinner.sourceMesh.name + " (skinned)";
                meshes[skinner] = mesh;
            }

            Matrix4x4 skinnerToSolver = solver.transform.worldToLocalMatrix * skinner.transform.localToWorldMatrix;
            Vector3[] vertices = skinner.sourceMesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = skinnerToSolver.MultiplyPoint3x4(vertices[i]);
            }

            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = skinner.sourceMesh.triangles;
            return true;
        }
    }
}
