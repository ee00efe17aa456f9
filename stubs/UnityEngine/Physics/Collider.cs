// Stand-in for Unity's 3D colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider): plain geometry, no physics engine.
using System;

namespace UnityEngine
{
    /// <summary>Base of the 3D colliders: world shape from the transform (position, rotation, lossy scale).</summary>
    public abstract class Collider : Component
    {
        protected Collider() { Physics.Register(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or its nearest parent.</summary>
        public Rigidbody attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody>() : null;

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds => StandInShape(transform.position, transform.rotation).WorldBounds();

        /// <summary>The point itself when inside the collider, else the nearest point on its surface.</summary>
        public Vector3 ClosestPoint(Vector3 position) => StandInShape(transform.position, transform.rotation).ClosestPoint(position);

        /// <summary>This collider only, ignoring layers and the trigger flag; a ray starting inside does not hit.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            return StandInRaycast(ray, maxDistance, out hitInfo);
        }

        internal virtual bool StandInRaycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var shape = StandInShape(transform.position, transform.rotation);
            if (!shape.Raycast(ray, maxDistance, out float t, out Vector3 n)) return false;
            hit = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, m_Collider = this };
            return true;
        }

        /// <summary>The collider's world shape with its transform at the given pose (scale from the transform).</summary>
        internal abstract Shape StandInShape(Vector3 position, Quaternion rotation);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape StandInShape(Vector3 position, Quaternion rotation)
        {
            Vector3 s = transform.lossyScale;
            return Shape.Box(position + rotation * Vector3.Scale(s, center), rotation, Vector3.Scale(s, size) * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override Shape StandInShape(Vector3 position, Quaternion rotation)
        {
            Vector3 s = Shape.Abs(transform.lossyScale);
            Vector3 c = position + rotation * Vector3.Scale(transform.lossyScale, center);
            return Shape.Capsule(c, c, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>Axis of the capsule in local space: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        internal override Shape StandInShape(Vector3 position, Quaternion rotation)
        {
            Vector3 s = Shape.Abs(transform.lossyScale);
            int d = Mathf.Clamp(direction, 0, 2);
            float r = radius * Mathf.Max(s[(d + 1) % 3], s[(d + 2) % 3]);
            float halfHeight = Mathf.Max(height * s[d] * 0.5f, r);
            Vector3 axis = Vector3.zero;
            axis[d] = 1f;
            Vector3 c = position + rotation * Vector3.Scale(transform.lossyScale, center);
            Vector3 a = rotation * axis * (halfHeight - r);
            return Shape.Capsule(c - a, c + a, r);
        }
    }

    /// <summary>Collider over a mesh: raycasts hit its real triangles (front faces) and report the UV.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        void Awake()
        {
            if (sharedMesh == null && TryGetComponent(out MeshFilter filter)) sharedMesh = filter.sharedMesh;
        }

        /// <summary>The mesh's local bounds as a box (used for overlaps, ClosestPoint and penetration).</summary>
        internal override Shape StandInShape(Vector3 position, Quaternion rotation)
        {
            Vector3 s = transform.lossyScale;
            Bounds b = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return Shape.Box(position + rotation * Vector3.Scale(s, b.center), rotation, Vector3.Scale(s, b.extents));
        }

        internal override bool StandInRaycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null) return false;
            Vector3[] verts = sharedMesh.StandInVertices;
            int[] tris = sharedMesh.triangles;
            Vector2[] uv = sharedMesh.StandInUV;
            var world = new Vector3[verts.Length];
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < verts.Length; i++) world[i] = m.MultiplyPoint3x4(verts[i]);

            bool found = false;
            float best = maxDistance;
            Vector3 o = ray.origin, d = ray.direction;
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Vector3 v0 = world[tris[t]], v1 = world[tris[t + 1]], v2 = world[tris[t + 2]];
                Vector3 e1 = v1 - v0, e2 = v2 - v0;
                Vector3 n = Vector3.Cross(e1, e2);
                // Back faces are not hit (clockwise winding seen from the front, as Unity draws it).
                if (Vector3.Dot(n, d) >= 0f) continue;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = o - v0;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * inv;
                if (v < 0f || u + v > 1f) continue;
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist < 0f || dist > best) continue;
                best = dist;
                found = true;
                var bary = new Vector3(1f - u - v, u, v);
                Vector2 tc = Vector2.zero;
                if (uv.Length == verts.Length && uv.Length > 0)
                    tc = uv[tris[t]] * bary.x + uv[tris[t + 1]] * bary.y + uv[tris[t + 2]] * bary.z;
                hit = new RaycastHit
                {
                        point = o + d * dist, normal = n.normalized, distance = dist, m_Collider = this, m_UV = tc,
                };
            }
            return found;
        }
    }
}
