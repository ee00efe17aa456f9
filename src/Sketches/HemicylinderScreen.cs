/*
 * Generates and keeps a cylinder-section mesh whose surface faces inward toward the axis, so it
 * reads as a curved screen when viewed from inside. Rebuild writes vertices, normals, UVs and
 * triangles into one reused dynamic mesh and assigns it to the MeshFilter. EnsureMesh skips that
 * work while the cached build parameters still match. Enabling the component and inspector edits
 * force a rebuild, edit-mode Update catches other changes, and OnDestroy frees the mesh.
 */
using UnityEngine;

namespace Sketches
{
    /// <summary>
    /// Builds an inward-facing cylindrical arc screen centered on local +Z. An arc of 180 degrees gives a hemicylinder.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public sealed class HemicylinderScreen : MonoBehaviour
    {
        [SerializeField] private float radius = 3f;
        [SerializeField] private float height = 2.2f;
        [SerializeField, Range(10f, 360f)] private float arcDegrees = 180f;
        [SerializeField, Min(2)] private int radialSegments = 48;
        [SerializeField, Min(1)] private int heightSegments = 1;

        private MeshFilter _filter;
        private Mesh _mesh;
        /// <summary>
        /// Parameters of the last build, compared by EnsureMesh; the segment counts are stored
        /// after clamping.
        /// </summary>
        private float _builtRadius;
        private float _builtHeight;
        private float _builtArc;
        private int _builtRadial;
        private int _builtHeightSegs;

        private void OnEnable()
        {
            EnsureMesh(true);
        }

        private void OnValidate()
        {
            EnsureMesh(true);
        }

        private void Update()
        {
            // In play mode the shape is rebuilt only on enable, validation or an explicit Rebuild
            // call.
            if (!Application.isPlaying)
                EnsureMesh(false);
        }

        private void EnsureMesh(bool force)
        {
            if (!force &&
                _mesh != null &&
                Mathf.Approximately(_builtRadius, radius) &&
                Mathf.Approximately(_builtHeight, height) &&
                Mathf.Approximately(_builtArc, arcDegrees) &&
                _builtRadial == radialSegments &&
                _builtHeightSegs == heightSegments)
                return;
            Rebuild();
        }

        [ContextMenu("Rebuild Mesh")]
        public void Rebuild()
        {
            if (_filter == null)
                _filter = GetComponent<MeshFilter>();
            if (_mesh == null)
            {
                _mesh = new Mesh { name = "CylinderScreen" };
                _mesh.MarkDynamic();
            }

            int rs = Mathf.Max(2, radialSegments);
            int hs = Mathf.Max(1, heightSegments);
            // One extra column and one extra row duplicate the edge vertices so U and V reach
            // exactly 1; for example, 48 radial and 1 height segments give 49 × 2 = 98 vertices
            // and 288 triangle indices.
            int vPerRow = rs + 1;
            int vertexCount = vPerRow * (hs + 1);

            Vector3[] vertices = new Vector3[vertexCount];
            Vector3[] normals = new Vector3[vertexCount];
            Vector2[] uvs = new Vector2[vertexCount];

            float halfArcRad = arcDegrees * Mathf.Deg2Rad * 0.5f;
            float halfH = height * 0.5f;

            for (int row = 0; row <= hs; row++)
            {
                float v = row / (float)hs;
                float y = -halfH + height * v;
                for (int col = 0; col <= rs; col++)
                {
                    float u = col / (float)rs;
                    // Angles sweep from −halfArc to +halfArc; using sin for X and cos for Z puts
                    // the middle of the arc (u = 0.5) on local +Z.
                    float angle = -halfArcRad + halfArcRad * 2f * u;
                    float sin = Mathf.Sin(angle);
                    float cos = Mathf.Cos(angle);
                    int i = row * vPerRow + col;
                    vertices[i] = new Vector3(radius * sin, y, radius * cos);
                    // Normals are the negated radial direction and point at the axis, so lighting
                    // is correct for a viewer inside the arc.
                    normals[i] = new Vector3(-sin, 0f, -cos);
                    uvs[i] = new Vector2(u, v);
                }
            }

            int[] tris = new int[rs * hs * 6];
            int ti = 0;
            for (int row = 0; row < hs; row++)
            {
                for (int col = 0; col < rs; col++)
                {
                    int a = row * vPerRow + col;
                    int b = a + 1;
                    int c = a + vPerRow;
                    int d = c + 1;
                    // Winding a, c, b then b, c, d makes each quad front-facing from inside the
                    // cylinder.
                    tris[ti++] = a;
                    tris[ti++] = c;
                    tris[ti++] = b;
                    tris[ti++] = b;
                    tris[ti++] = c;
                    tris[ti++] = d;
                }
            }

            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.normals = normals;
            _mesh.uv = uvs;
            _mesh.triangles = tris;
            _mesh.RecalculateBounds();

            _filter.sharedMesh = _mesh;

            _builtRadius = radius;
            _builtHeight = height;
            _builtArc = arcDegrees;
            _builtRadial = rs;
            _builtHeightSegs = hs;
        }

        private void OnDestroy()
        {
            if (_mesh == null)
                return;
            // Destroy cannot be used outside play mode, so edit-mode teardown uses
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(_mesh);
            else
                DestroyImmediate(_mesh);
        }
    }
}
