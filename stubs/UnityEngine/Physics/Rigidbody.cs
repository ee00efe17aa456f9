// Stand-in for Unity's Rigidbody and SpringJoint: plain semi-implicit Euler integration in the fixed step, no physics engine.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>
    /// A body moved in each fixed step: gravity, forces, springs and damping change its velocity,
    /// which moves its transform. A kinematic body moves only by MovePosition / MoveRotation.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 _force, _deltaV;
        Vector3? _movePosition;
        Quaternion? _moveRotation;

        public Rigidbody() { Physics.Register(); }

        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        /// <summary>Radians per second around the world axis.</summary>
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _force += force * mass; break;
                case ForceMode.Impulse: _deltaV += force / mass; break;
                case ForceMode.VelocityChange: _deltaV += force; break;
            }
        }

        /// <summary>Moves the body to the position in the next physics step.</summary>
        public void MovePosition(Vector3 position) => _movePosition = position;
        public void MoveRotation(Quaternion rotation) => _moveRotation = rotation;

        internal float StandInInverseMass => isKinematic || mass <= 0f ? 0f : 1f / mass;

        internal void StandInIntegrate(float dt)
        {
            Transform t = transform;
            if (!isKinematic)
            {
                Vector3 v = linearVelocity + _deltaV + _force / Mathf.Max(mass, 1e-6f) * dt;
                if (useGravity) v += Physics.gravity * dt;
                v *= 1f / (1f + dt * linearDamping);
                linearVelocity = v;
                Vector3 w = angularVelocity * (1f / (1f + dt * angularDamping));
                angularVelocity = w;
                t.position += v * dt;
                if (w.sqrMagnitude > 1e-12f)
                    t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            }
            if (_movePosition.HasValue)
            {
                if (isKinematic) linearVelocity = (_movePosition.Value - t.position) / dt;
                t.position = _movePosition.Value;
            }
            if (_moveRotation.HasValue) t.rotation = _moveRotation.Value;
            _force = _deltaV = Vector3.zero;
            _movePosition = null;
            _moveRotation = null;
        }
    }

    /// <summary>Base of the joints: ties this object's Rigidbody to connectedBody (or to a world point).</summary>
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        /// <summary>Anchor in this body's local space.</summary>
        public Vector3 anchor { get; set; }
        /// <summary>Anchor in the connected body's local space, or in world space without one.</summary>
        public Vector3 connectedAnchor { get; set; }
    }

    /// <summary>
    /// Keeps the anchors between minDistance and maxDistance: beyond them a force of
    /// spring × excess (plus damper × closing speed) pulls or pushes both bodies along the line.
    /// </summary>
    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }

        internal void StandInApply(float dt)
        {
            var body = GetComponent<Rigidbody>();
            if (body == null) return;
            Rigidbody other = connectedBody != null && connectedBody.gameObject.activeInHierarchy ? connectedBody : null;
            Vector3 a = body.transform.TransformPoint(anchor);
            Vector3 b = other != null ? other.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            Vector3 d = b - a;
            float dist = d.magnitude;
            if (dist < 1e-6f) return;
            float excess = dist > maxDistance ? dist - maxDistance : dist < minDistance ? dist - minDistance : 0f;
            if (excess == 0f) return;
            Vector3 n = d / dist;
            float invA = body.StandInInverseMass, invB = other != null ? other.StandInInverseMass : 0f;
            if (invA + invB <= 0f) return;
            float closing = Vector3.Dot((other != null ? other.linearVelocity : Vector3.zero) - body.linearVelocity, n);
            // The damping force never more than stops the relative motion within one step.
            float maxDamp = Mathf.Abs(closing) / ((invA + invB) * dt);
            float f = spring * excess + Mathf.Clamp(damper * closing, -maxDamp, maxDamp);
            body.AddForce(n * f);
            if (other != null) other.AddForce(-n * f);
        }
    }
}
