// Stand-in for Unity's Mesh and MeshFilter: the mesh keeps its arrays in memory and recomputes bounds, normals and tangents for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    /// <summary>Vertices with their normals, uvs and tangents, and triangles per sub-mesh.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Vector3[] _normals = Array.Empty<Vector3>();
        Vector4[] _tangents = Array.Empty<Vector4>();
        Vector2[][] _uvs = new Vector2[8][];
        List<int[]> _subMeshes = new List<int[]> { Array.Empty<int>() };

        public Rendering.IndexFormat indexFormat { get; set; } = Rendering.IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;
        internal bool StandInDynamic { get; private set; }

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
        public Vector2[] uv { get => GetUV(0); set => _uvs[0] = value != null ? (Vector2[])value.Clone() : null; }

        /// <summary>All sub-meshes' triangles one after another; setting makes a single sub-mesh.</summary>
        public int[] triangles
        {
            get => _subMeshes.SelectMany(s => s).ToArray();
            set
            {
                _subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : Array.Empty<int>() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value) _subMeshes.Add(Array.Empty<int>());
                if (value >= 0 && _subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        internal Vector3[] StandInVertices => _vertices;
        internal Vector2[] StandInUV => _uvs[0] ?? Array.Empty<Vector2>();

        Vector2[] GetUV(int channel) => _uvs[channel] != null ? (Vector2[])_uvs[channel].Clone() : Array.Empty<Vector2>();

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ToArray();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            _subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles(triangles.ToArray(), submesh, calculateBounds);

        /// <summary>Empties vertices, attributes and triangles.</summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _tangents = Array.Empty<Vector4>();
            _uvs = new Vector2[8][];
            _subMeshes = new List<int[]> { Array.Empty<int>() };
            bounds = default;
        }

        public void MarkDynamic() => StandInDynamic = true;
        /// <summary>Nothing is uploaded here; the arrays are already what a reader sees.</summary>
        public void MarkModified() { }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' area-weighted face normals.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var tris in _subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>Tangents along the uv's u direction, orthogonal to the normal; w is the handedness.</summary>
        public void RecalculateTangents()
        {
            int count = _vertices.Length;
            Vector2[] uv = _uvs[0];
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            if (uv != null && uv.Length == count)
            {
                foreach (var tris in _subMeshes)
                {
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                        Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
                        Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
                        float det = d1.x * d2.y - d2.x * d1.y;
                        if (Mathf.Abs(det) < 1e-12f) continue;
                        float r = 1f / det;
                        Vector3 t = (e1 * d2.y - e2 * d1.y) * r, s = (e2 * d1.x - e1 * d2.x) * r;
                        tan[a] += t; tan[b] += t; tan[c] += t;
                        bit[a] += s; bit[b] += s; bit[c] += s;
                    }
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.up;
                Vector3 t = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (t.sqrMagnitude < 1e-12f) t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right);
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            _tangents = result;
        }

        protected internal override Object StandInClone()
        {
            var m = (Mesh)base.StandInClone();
            m._vertices = (Vector3[])_vertices.Clone();
            m._normals = (Vector3[])_normals.Clone();
            m._tangents = (Vector4[])_tangents.Clone();
            m._uvs = _uvs.Select(u => (Vector2[])u?.Clone()).ToArray();
            m._subMeshes = _subMeshes.Select(s => (int[])s.Clone()).ToList();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        bool _owned;

        public Mesh sharedMesh { get => _mesh; set { _mesh = value; _owned = false; } }
    }
}
