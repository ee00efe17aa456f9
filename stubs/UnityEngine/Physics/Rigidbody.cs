// Stand-in for Unity's Rigidbody and SpringJoint: plain semi-implicit Euler integration in the fixed step, no physics engine.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0 }

    /// <summary>
    /// A body of mass 1 moved in each fixed step: gravity, forces, springs and damping change its
    /// velocity, which moves its transform. A kinematic body moves only by MovePosition / MoveRotation.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 _force;
        Vector3? _movePosition;
        Quaternion? _moveRotation;

        public Rigidbody() { Physics.Register(); }

        public Vector3 linearVelocity { get; set; }
        public float linearDamping { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _force += force;

        /// <summary>Moves the body to the position in the next physics step.</summary>
        public void MovePosition(Vector3 position) => _movePosition = position;
        public void MoveRotation(Quaternion rotation) => _moveRotation = rotation;

        internal float StandInInverseMass => isKinematic ? 0f : 1f;

        internal void StandInIntegrate(float dt)
        {
            Transform t = transform;
            if (!isKinematic)
            {
                Vector3 v = linearVelocity + _force * dt;
                if (useGravity) v += Physics.gravity * dt;
                v *= 1f / (1f + dt * linearDamping);
                linearVelocity = v;
                t.position += v * dt;
            }
            if (_movePosition.HasValue)
            {
                if (isKinematic) linearVelocity = (_movePosition.Value - t.position) / dt;
                t.position = _movePosition.Value;
            }
            if (_moveRotation.HasValue) t.rotation = _moveRotation.Value;
            _force = Vector3.zero;
            _movePosition = null;
            _moveRotation = null;
        }
    }

    /// <summary>Base of the joints: ties this object's Rigidbody to connectedBody (or to the world origin).</summary>
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    /// <summary>
    /// Keeps the bodies' origins between minDistance and maxDistance: beyond them a force of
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
            Vector3 a = body.transform.position;
            Vector3 b = other != null ? other.transform.position : Vector3.zero;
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
