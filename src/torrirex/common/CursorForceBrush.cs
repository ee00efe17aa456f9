using System.Collections.Generic;
using Obi;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// The brush form of <see cref="CursorParticleForce"/>: the same modes, clicks and drags, but
    /// the force goes to every active particle within <see cref="ForceRadius"/> of the cursor ray
    /// instead of the single nearest one. The nearest of them along the ray sets the depth of the
    /// cursor plane in Motion mode.
    /// </summary>
    public sealed class CursorForceBrush : CursorParticleForce
    {
        [SerializeField, Min(0.01f)]
        [Tooltip("Diameter of the brush in world units.")]
        float brushSize = 0.5f;

        [SerializeField, Min(1f)]
        [Tooltip("The force reaches this many brush radii from the cursor ray.")]
        float forceRadiusMultiplier = 2.4f;

        readonly List<int> _underBrush = new List<int>();
        readonly List<int> _pushed = new List<int>();

        public float BrushSize
        {
            get => brushSize;
            set => brushSize = Mathf.Max(0.01f, value);
        }

        public float ForceRadiusMultiplier
        {
            get => forceRadiusMultiplier;
            set => forceRadiusMultiplier = Mathf.Max(1f, value);
        }

        /// <summary>
        /// Distance from the cursor ray, in world units, within which particles are pushed: the
        /// brush radius times the multiplier (0.5 × 0.5 × 2.4 = 0.6 by default).
        /// </summary>
        public float ForceRadius => brushSize * 0.5f * forceRadiusMultiplier;

        /// <summary>
        /// Collects the active particles in front of the camera within the force radius of the
        /// ray, and returns the nearest of them along the ray, or -1 if none.
        /// </summary>
        protected override int PickParticle(Ray ray)
        {
            _underBrush.Clear();
            int nearestIndex = -1;
            float nearestT = float.MaxValue;
            float radius = ForceRadius;
            Matrix4x4 l2w = solver.transform.localToWorldMatrix;

            for (int i = 0; i < solver.activeParticleCount; ++i)
            {
                int p = solver.activeParticles[i];
                Vector3 wp = l2w.MultiplyPoint3x4(solver.positions[p]);
                Vector3 onRay = ObiUtils.ProjectPointLine(
                    ray.origin, ray.origin + ray.direction, wp, out float t, false);

                if (t < 0f || Vector3.SqrMagnitude(wp - onRay) > radius * radius) { continue; }

                _underBrush.Add(p);
                if (t < nearestT)
                {
                    nearestT = t;
                    nearestIndex = p;
                }
            }

            return nearestIndex;
        }

        /// <summary>
        /// Writes the force to every particle under the brush; particles pushed last frame that
        /// have left the brush are cleared first.
        /// </summary>
        protected override void SetWorldForce(int index, Vector3 worldForce)
        {
            ClearForce();
            foreach (int p in _underBrush)
            {
                base.SetWorldForce(p, worldForce);
                _pushed.Add(p);
            }
        }

        protected override void ClearForce()
        {
            if (solver != null)
            {
                foreach (int p in _pushed)
                {
                    // Skips indices left over after the solver's particle buffers shrank.
                    if (p < solver.externalForces.count) base.SetWorldForce(p, Vector3.zero);
                }
            }

            _pushed.Clear();
        }
    }
}
