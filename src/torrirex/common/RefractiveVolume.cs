/*
 * Registers each enabled volume in a static list that other code reads through Active. For each
 * volume it resolves the mesh and transform to draw, and absorption values read from its
 * renderer's shared material. TryGetDrawMesh tries, in order, a sibling IRefractiveMeshSource, the
 * explicit override, the MeshCollider, the MeshFilter and the SkinnedMeshRenderer, taking the
 * first whose mesh has at least one vertex. Components are looked up lazily by CacheComponents,
 * which the mesh and material accessors call first. That way lookups also work in edit mode under
 * ExecuteAlways and before OnEnable has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace torrirex.common
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class RefractiveVolume : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances: OnEnable adds the volume and OnDisable removes it.
        /// </summary>
        private static readonly List<RefractiveVolume> s_Active = new List<RefractiveVolume>();
        /// <summary>
        /// Property IDs are computed once and reused for every material read and property block
        /// write.
        /// </summary>
        private static readonly int AbsorptionColorId = Shader.PropertyToID("_AbsorptionColor");
        private static readonly int AbsorptionDensityId = Shader.PropertyToID("_AbsorptionDensity");

        [SerializeField]
        [Tooltip("Optional explicit mesh. If null, resolved from MeshCollider / MeshFilter / SkinnedMeshRenderer.")]
        private Mesh meshOverride;

        [SerializeField]
        [Tooltip("Optional transform used for DrawMesh. Defaults to this transform.")]
        private Transform meshTransform;

        /// <summary>
        /// Each cache is fetched only while it is null, so a component added after the first lookup
        /// is still found on a later CacheComponents call.
        /// </summary>
        private MeshFilter _meshFilter;
        private MeshCollider _meshCollider;
        private SkinnedMeshRenderer _skinned;
        private Renderer _renderer;
        private IRefractiveMeshSource _meshSource;
        private MaterialPropertyBlock _mpb;

        // ------------------------------------------------------------------
        // Beer-Lambert absorption driven by the RefractiveMaterial shader.
        // ------------------------------------------------------------------

        public Color AbsorptionColor
        {
            get
            {
                // White is returned when there is no renderer or the material lacks the property.
                Material m = OpticalMaterial;
                return m != null && m.HasProperty(AbsorptionColorId)
                    ? m.GetColor(AbsorptionColorId)
                    : Color.white;
            }
        }

        public float AbsorptionDensity
        {
            get
            {
                Material m = OpticalMaterial;
                // A negative density is clamped, e.g. -2 reads as 0; a missing property reads as
                // 1.
                return m != null && m.HasProperty(AbsorptionDensityId)
                    ? Mathf.Max(0f, m.GetFloat(AbsorptionDensityId))
                    : 1f;
            }
        }

        private Material OpticalMaterial
        {
            get
            {
                CacheComponents();
                // sharedMaterial is read, so querying absorption does not create a per-renderer
                // material instance.
                return _renderer != null ? _renderer.sharedMaterial : null;
            }
        }

        public static IReadOnlyList<RefractiveVolume> Active
        {
            get { return s_Active; }
        }

        private void OnEnable()
        {
            CacheComponents();

            // The Contains check keeps the list free of duplicates if OnEnable runs more than once
            // without an OnDisable in between.
            if (!s_Active.Contains(this))
            {
                s_Active.Add(this);
            }
        }

        private void OnDisable()
        {
            s_Active.Remove(this);
        }

        private void OnValidate()
        {
            CacheComponents();
        }

        private void CacheComponents()
        {
            if (_meshFilter == null) _meshFilter = GetComponent<MeshFilter>();
            if (_meshCollider == null) _meshCollider = GetComponent<MeshCollider>();
            if (_skinned == null) _skinned = GetComponent<SkinnedMeshRenderer>();
            if (_renderer == null) _renderer = GetComponent<Renderer>();
            if (_meshSource == null) _meshSource = GetComponent(typeof(IRefractiveMeshSource)) as IRefractiveMeshSource;
            // This writes into the serialized field, so the default becomes stored rather than
            // recomputed.
            if (meshTransform == null) meshTransform = transform;
        }

        public void SetMeshOverride(Mesh mesh)
        {
            meshOverride = mesh;
        }

        public bool TryGetDrawMesh(out Mesh mesh, out Matrix4x4 localToWorld)
        {
            CacheComponents();
            // Every branch except the mesh source keeps this matrix; only the provider supplies
            // its own.
            localToWorld = (meshTransform != null ? meshTransform : transform).localToWorldMatrix;

            // 0) Deforming-mesh provider (e.g. Obi softbody skinner).
            if ((_meshSource as Behaviour) == null || ((Behaviour)_meshSource).isActiveAndEnabled)
            {
                // The provider is consulted only when it is not a Behaviour or is active and
                // enabled, so disabling it falls back to the static meshes below.
                if (_meshSource != null &&
                    _meshSource.TryGetRefractiveMesh(out Mesh sourceMesh, out Matrix4x4 sourceL2W) &&
                    sourceMesh != null && sourceMesh.vertexCount > 0)
                {
                    mesh = sourceMesh;
                    localToWorld = sourceL2W;
                    return true;
                }
            }

            // 1) Explicit override wins.
            if (meshOverride != null && meshOverride.vertexCount > 0)
            {
                // The override is drawn with meshTransform's matrix set above.
                mesh = meshOverride;
                return true;
            }

            // 2) MeshCollider - the natural choice for a Cornea/Glass body.
            if (_meshCollider != null && _meshCollider.sharedMesh != null &&
                _meshCollider.sharedMesh.vertexCount > 0)
            {
                mesh = _meshCollider.sharedMesh;
                return true;
            }

            // 3) MeshFilter.
            if (_meshFilter != null && _meshFilter.sharedMesh != null &&
                _meshFilter.sharedMesh.vertexCount > 0)
            {
                mesh = _meshFilter.sharedMesh;
                return true;
            }

            // 4) SkinnedMeshRenderer.
            if (_skinned != null && _skinned.sharedMesh != null && _skinned.sharedMesh.vertexCount > 0)
            {
                mesh = _skinned.sharedMesh;
                return true;
            }

            // A false return means no source had a mesh with vertices.
            mesh = null;
            return false;
        }

        public MaterialPropertyBlock GetPropertyBlock()
        {
            // One block is reused and cleared on each call, so callers must read it before the
            // next call overwrites it; only the absorption color is written, not the density.
            if (_mpb == null) _mpb = new MaterialPropertyBlock();

            _mpb.Clear();
            _mpb.SetColor(AbsorptionColorId, AbsorptionColor);
            return _mpb;
        }
    }
}
