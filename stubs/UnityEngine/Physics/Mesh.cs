// Stand-in for Unity's Mesh and MeshFilter: the mesh keeps its arrays in memory and recomputes bounds and normals for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    /// <summary>
    /// Vertices with their normals and uvs, and one list of triangles. Every write replaces a whole
    /// array (none is changed in place), so a clone may share them.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Vector3[] _normals = Array.Empty<Vector3>();
        Vector2[] _uv;
        int[] _triangles = Array.Empty<int>();

        public Rendering.IndexFormat indexFormat { get; set; } = Rendering.IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
        public Vector2[] uv { get => StandInUV.ToArray(); set => _uv = value != null ? (Vector2[])value.Clone() : null; }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                _triangles = value != null ? (int[])value.Clone() : Array.Empty<int>();
                RecalculateBounds();
            }
        }

        internal Vector3[] StandInVertices => _vertices;
        internal Vector2[] StandInUV => _uv ?? Array.Empty<Vector2>();

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        /// <summary>Only channel 0 is kept (the only one used).</summary>
        public void SetUVs(int channel, List<Vector2> uvs) => _uv = uvs.ToArray();

        /// <summary>Only sub-mesh 0 exists (the only one used).</summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            _triangles = triangles.ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        /// <summary>Empties vertices, attributes and triangles.</summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _uv = null;
            _triangles = Array.Empty<int>();
            bounds = default;
        }

        /// <summary>Nothing is uploaded here; the arrays are already what a reader sees.</summary>
        public void MarkDynamic() { }
        public void MarkModified() { }
        /// <summary>Tangents are not kept: nothing reads them.</summary>
        public void RecalculateTangents() { }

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
            int[] tris = _triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
