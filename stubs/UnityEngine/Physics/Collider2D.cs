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
        public Vector2 offset { get; set; } = Vector2.zero;

        /// <summary>World-space axis-aligned box around the collider (z is the transform's).</summary>
        public abstract Bounds bounds { get; }

        /// <summary>Overlap in x/y: circle against circle exactly, anything else by bounds.</summary>
        internal virtual bool StandInOverlaps(Collider2D other)
        {
            Bounds a = bounds, b = other.bounds;
            return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
        }

        protected Bounds CornersBounds(Vector2 half)
        {
            var b = new Bounds(transform.TransformPoint(offset), Vector3.zero);
            for (int i = 0; i < 4; i++)
            {
                var local = new Vector3(offset.x + (i % 2 == 0 ? -half.x : half.x), offset.y + (i < 2 ? -half.y : half.y), 0f);
                b.Encapsulate(transform.TransformPoint(local));
            }
            return b;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds => CornersBounds(size * 0.5f);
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
                return new Bounds(transform.TransformPoint(offset), new Vector3(r * 2f, r * 2f, 0f));
            }
        }

        internal override bool StandInOverlaps(Collider2D other)
        {
            if (other is CircleCollider2D c)
            {
                Vector2 d = (Vector2)transform.TransformPoint(offset) - (Vector2)c.transform.TransformPoint(c.offset);
                return d.magnitude < WorldRadius + c.WorldRadius;
            }
            return base.StandInOverlaps(other);
        }
    }
}
