// Stand-in for Unity's 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D): plain x/y geometry for trigger messages.
using System;

namespace UnityEngine
{
    /// <summary>Base of the 2D colliders: shapes in the x/y plane of the transform.</summary>
    public abstract class Collider2D : Component
    {
        protected Collider2D() { Physics.Register(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World-space axis-aligned box around the collider (z is the transform's).</summary>
        public abstract Bounds bounds { get; }

        /// <summary>Overlap in x/y: circle against circle exactly, anything else by bounds.</summary>
        internal virtual bool StandInOverlaps(Collider2D other)
        {
            Bounds a = bounds, b = other.bounds;
            return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>Around the four corners as the transform places them.</summary>
        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.position, Vector3.zero);
                for (int i = 0; i < 4; i++)
                {
                    b.Encapsulate(transform.TransformPoint(new Vector3((i % 2 == 0 ? -0.5f : 0.5f) * size.x, (i < 2 ? -0.5f : 0.5f) * size.y, 0f)));
                }
                return b;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(transform.position, new Vector3(r * 2f, r * 2f, 0f));
            }
        }

        internal override bool StandInOverlaps(Collider2D other)
        {
            if (other is CircleCollider2D c)
            {
                Vector2 d = (Vector2)transform.position - (Vector2)c.transform.position;
                return d.magnitude < WorldRadius + c.WorldRadius;
            }
            return base.StandInOverlaps(other);
        }
    }
}
