using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;
using Obi;

namespace torrirex.common
{
    /// <summary>
    /// Controls a force on a single particle (<see cref="particleIndex"/>) based on the cursor.
    ///
    /// <para><b>Radial</b> (default): the cursor sets direction only; magnitude is controlled
    /// by the inspector settings. LMB/RMB press adds a one-shot <see cref="leftClickImpulse"/> or
    /// <see cref="rightClickImpulse"/> along the ray for <see cref="ClickImpulseDuration"/> seconds;
    /// holding adds <see cref="leftDragForce"/>/<see cref="rightDragForce"/> each frame.</para>
    ///
    /// <para><b>Motion</b>: applies force only when the cursor moves (side-to-side), perpendicular
    /// to the camera ray, like dragging a lacrosse cradle. Faster motion = stronger force. Motion
    /// is only active when the cursor is actually moving; stopping clears the force entirely.</para>
    /// </summary>
    [DisallowMultipleComponent]
    [MovedFrom(true, "Sketches", null, null)]
    public class CursorParticleForce : MonoBehaviour
    {
        [SerializeField]
        protected Obi.ObiSolver solver;

        [SerializeField]
        CursorForceMode mode;

        /// <summary>See <see cref="ObiSolver.externalForces"/>, base radial or motion force applied every frame.</summary>
        [SerializeField]
        float constantForce;

        /// <summary>
        /// See <see cref="ObiSolver.externalForces"/>, one-shot force on LMB press along the cursor ray for
        /// <see cref="ClickImpulseDuration"/>.
        /// </summary>
        [FormerlySerializedAs("leftClickForce")]
        [TooltipAttribute("One-shot force along the cursor ray for Impulse Duration on LMB down.")]
        [SerializeField]
        float leftClickImpulse = 1000;

        /// <summary> See <see cref="ObiSolver.externalForces"/>, one-shot force on RMB press. </summary>
        [FormerlySerializedAs("rightClickForce")]
        [TooltipAttribute("One-shot force along the cursor ray for Impulse Duration on RMB down.")]
        [SerializeField]
        float rightClickImpulse = 10_000f;

        /// <summary>See <see cref="ObiSolver.externalForces"/>, extra force while LMB held.</summary>
        [TooltipAttribute("Extra force while LMB held (Radial: along ray; Motion: speed scale).")]
        [SerializeField]
        float leftDragForce = 100f;

        /// <summary>See <see cref="ObiSolver.externalForces"/>, extra force while RMB held.</summary>
        [TooltipAttribute("Extra force while RMB held (Radial: along ray; Motion: speed scale).")]
        [SerializeField]
        float rightDragForce = 100f;

        /// <summary> Seconds an LMB/RMB one-shot stays active after the press (min 0.01). </summary>
        [SerializeField, Min(0.01f)]
        float clickImpulseDuration = 0.1f;

        /// <summary>Motion mode: world speed treated as zero, prevents jitter when cursor is still.</summary>
        [SerializeField, Min(0f)]
        float motionDeadzone = 0.01f;

        /// <summary>Widens the per-particle raycast sphere so the particle is easier to hit.</summary>
        [SerializeField]
        float raycastRadiusScale = 2f;

        /// <summary>Index into <see cref="ObiSolver.externalForces"/>for whichever particle was nearest the cursor ray this frame.</summary>
        [SerializeField]
        int particleIndex = -1;

        // Seconds remaining on each active one-shot; 0 = inactive.
        float leftImpulseRemaining;
        float rightImpulseRemaining;

        Vector3 previousCursorWorld; // world position on the particle's depth plane last frame
        bool hasPreviousCursorWorld;

        /// <summary> Selects radial (ray-direction) or motion (cursor-delta) force. </summary>
        public CursorForceMode Mode
        {
            get => mode;
            set => mode = value;
        }
        /// <summary> Per-frame base force magnitude, independent of clicks or drags. </summary>
        public float ConstantForce
        {
            get => constantForce;
            set => constantForce = value;
        }

        public float LeftClickImpulse
        {
            get => leftClickImpulse;
            set => leftClickImpulse = value;
        }

        public float RightClickImpulse
        {
            get => rightClickImpulse;
            set => rightClickImpulse = value;
        }

        public float LeftDragForce
        {
            get => leftDragForce;
            set => leftDragForce = value;
        }

        public float RightDragForce
        {
            get => rightDragForce;
            set => rightDragForce = value;
        }

        /// <summary> How long each one-shot impulse lasts after LMB/RMB is pressed. </summary>
        public float ClickImpulseDuration
        {
            get => clickImpulseDuration;
            set => clickImpulseDuration = Mathf.Max(0.01f, value);
        }

        /// <summary> Motion mode: cursor speeds at or below this (world units/sec) count as still. </summary>
        public float MotionDeadzone
        {
            get => motionDeadzone;
            set => motionDeadzone = Mathf.Max(0f, value);
        }

        void OnEnable()
        {
            if(solver == null)
            {
                solver = GetComponentInParent<ObiSolver>();
            }
        }

        void OnDisable()
        {
            ResetMotion();
            ClearForce();
            leftImpulseRemaining = 0f;
            rightImpulseRemaining = 0f;
        }

        void Update()
        {
            if(solver == null)
            {
                return;
            }

            // A null subscene is handled by TryGetPointerPosition, which then reads the screen
            // mouse position instead.
            Subscene sub = this.ContainingSubscene();
            Camera cam = sub.GetCamera();
            if(cam == null || !TryGetPointerPosition(sub, out Vector2 pointerPosition))
            {
                // Losing the camera or pointer clears the force and cancels any pending one-shot,
                // so a press is never replayed once the cursor returns.
                ResetMotion();
                ClearForce();
                particleIndex = -1;
                leftImpulseRemaining = 0f;
                rightImpulseRemaining = 0f;
                return;
            }

            Ray ray = cam.ScreenPointToRay(pointerPosition);
            // The particle is re-picked every frame; the force written last frame is cleared off the
            // old index when the pick moves to a different particle.
            int picked = PickParticle(ray);
            if(picked < 0)
            {
                // Nothing under the cursor cancels pending impulses as well, so a click only
                // counts while a particle is hit.
                ResetMotion();
                ClearForce();
                particleIndex = -1;
                leftImpulseRemaining = 0f;
                rightImpulseRemaining = 0f;
                return;
            }

            if(picked != particleIndex)
            {
                ClearForce();
            }

            particleIndex = picked;

            // A press re-arms the full duration rather than stacking, so rapid clicks never exceed
            // one impulse per button.
            if(Input.GetMouseButtonDown(0) && leftClickImpulse > 0f)
            {
                leftImpulseRemaining = clickImpulseDuration;
            }

            if(Input.GetMouseButtonDown(1) && rightClickImpulse > 0f)
            {
                rightImpulseRemaining = clickImpulseDuration;
            }

            // The countdown runs before the force is applied, so with 0.1 s duration at 60 fps the
            // impulse lasts six frames, not seven.
            if(leftImpulseRemaining > 0f)
            {
                leftImpulseRemaining = Mathf.Max(0f,
                    leftImpulseRemaining - Time.deltaTime);
            }

            if(rightImpulseRemaining > 0f)
            {
                rightImpulseRemaining = Mathf.Max(0f,
                    rightImpulseRemaining - Time.deltaTime);
            }

            bool left = Input.GetMouseButton(0);
            bool right = Input.GetMouseButton(1);
            // Motion mode returns here, so the radial path never runs in the same frame.
            if(mode == CursorForceMode.Motion)
            {
                ApplyMotionForce(cam, pointerPosition, ray, left, right);
                return;
            }

            ApplyRadialForce(ray, left, right);
        }

        static bool TryGetPointerPosition(Subscene subscene, out Vector2 pointerPosition)
        {
            if(subscene != null)
            {
                return subscene.TryGetMousePosition(out pointerPosition);
            }

            pointerPosition = Subscene.ScreenMousePosition;
            return true;
        }

        /// <summary> Sum of the currently active one-shot impulses. </summary>
        float ActiveImpulseMagnitude()
        {
            float total = 0f;
            if(leftImpulseRemaining > 0f)
            {
                total += leftClickImpulse;
            }

            if(rightImpulseRemaining > 0f)
            {
                total += rightClickImpulse;
            }

            return total;
        }

        /// <summary> The held drag force. </summary>
        float HeldDragScale()
        {
            // Starts from constantForce, so Radial mode pushes along the ray even with no button
            // held.
            float total = constantForce;
            if(Input.GetMouseButton(0))
            {
                total += leftDragForce;
            }

            if(Input.GetMouseButton(1))
            {
                total += rightDragForce;
            }

            return total;
        }

        void ApplyRadialForce(Ray ray, bool left, bool right)
        {
            // Radial mode has no use for the motion baseline; dropping it avoids a large velocity
            // spike when switching back to Motion.
            ResetMotion();
            float scale = HeldDragScale() + ActiveImpulseMagnitude();
            // Near-zero totals write an explicit zero so a stale force from an earlier frame does
            // not linger.
            if(Mathf.Abs(scale) <= 1e-6f)
            {
                ClearForce();
                return;
            }

            SetWorldForce(particleIndex, ray.direction * scale);
        }

        void ApplyMotionForce(Camera camera, Vector2 pointerPosition, Ray ray, bool left, bool right)
        {
            // While an impulse is active it replaces motion force entirely and pushes along the
            // ray.
            float impulse = ActiveImpulseMagnitude();
            if(impulse > 0f)
            {
                ResetMotion();
                SetWorldForce(particleIndex, ray.direction * impulse);
                return;
            }

            Matrix4x4 l2w = solver.transform.localToWorldMatrix;
            // Depth is measured along the camera forward axis, which is what ScreenToWorldPoint
            // expects as its z value.
            float depth = Vector3.Dot(
                l2w.MultiplyPoint3x4(solver.positions[particleIndex]) -
                camera.transform.position,
                camera.transform.forward);
            // A particle at or behind the near plane gives no usable cursor plane, so motion
            // tracking restarts.
            if(depth <= camera.nearClipPlane)
            {
                ResetMotion();
                ClearForce();
                return;
            }

            Vector3 cursorWorld = camera.ScreenToWorldPoint(new Vector3(
                pointerPosition.x, pointerPosition.y, depth));
            float scale = HeldDragScale();
            if(hasPreviousCursorWorld && Time.deltaTime > 1e-6f &&
                Mathf.Abs(scale) > 1e-6f)
            {
                // Example: a 0.05 unit move over a 0.02 s frame is 2.5 units/s, which is then
                // multiplied by the drag scale.
                Vector3 cursorVelocity = (cursorWorld - previousCursorWorld) /
                    Time.deltaTime;
                // Only sideways motion counts; change along the view axis caused by particle depth
                // shifts is discarded.
                cursorVelocity = Vector3.ProjectOnPlane(cursorVelocity,
                    camera.transform.forward);
                if(cursorVelocity.magnitude > motionDeadzone)
                {
                    SetWorldForce(particleIndex, cursorVelocity * scale);
                }
                else
                {
                    ClearForce();
                }
            }
            else
            {
                ClearForce();
            }

            // The baseline is stored even when no force was applied, so the next frame measures
            // from here.
            previousCursorWorld = cursorWorld;
            hasPreviousCursorWorld = true;
        }

        protected virtual void SetWorldForce(int index, Vector3 worldForce)
        {
            // externalForces is in solver-local space, so world vectors are rotated into it first.
            solver.externalForces[index] = WorldToSolverVector(worldForce);
        }

        protected virtual void ClearForce()
        {
            if(solver == null || particleIndex < 0)
            {
                return;
            }

            // Guards against an index left over after the solver's particle buffers shrank.
            if(particleIndex >= solver.externalForces.count)
            {
                return;
            }

            solver.externalForces[particleIndex] = Vector4.zero;
        }

        Vector3 WorldToSolverVector(Vector3 worldVector)
        {
            // A direction transform ignores translation and rotates the vector into solver space.
            return solver.transform.InverseTransformDirection(worldVector);
        }

        void ResetMotion()
        {
            hasPreviousCursorWorld = false;
        }

        /// <summary> The particle the force is written to this frame, or -1 if none. </summary>
        protected virtual int PickParticle(Ray ray)
        {
            return ClosestParticle(solver, ray, raycastRadiusScale);
        }

        /// <summary>Closest active particle hit by <paramref name="ray"/>, or -1 if none.</summary>
        static int ClosestParticle(ObiSolver solver, Ray ray, float radiusScale)
        {
            int closestIndex = -1;
            float closestT = float.MaxValue;
            Matrix4x4 l2w = solver.transform.localToWorldMatrix;

            for(int i = 0; i < solver.activeParticleCount; ++i)
            {
                int p = solver.activeParticles[i];
                Vector3 wp = l2w.MultiplyPoint3x4(solver.positions[p]);

                // t is the distance along the ray; negative values lie behind the origin and are
                // skipped.
                Vector3 pos = ObiUtils.ProjectPointLine(
                    ray.origin, ray.origin + ray.direction, wp, out float t, false);

                if(t < 0f) { continue; }

                // Uses only the first principal radius, so ellipsoidal particles are hit-tested as
                // spheres of that size times radiusScale.
                float hitRadius = solver.principalRadii[p].x * radiusScale;
                if(Vector3.SqrMagnitude(wp - pos) <= hitRadius * hitRadius && t < closestT)
                {
                    closestT = t;
                    closestIndex = p;
                }
            }

            return closestIndex;
        }
    }
}
