using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Emits particles from a <see cref="ParticleSystem"/> every frame while this component is
    /// enabled (no shape module / spawn volume required). Optional distance scaling drives how
    /// many particles are emitted based on how far the transform moved this frame.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ParticleSystem))]
    [AddComponentMenu("torrirex.common/Particles/Particle Trail")]
    public sealed class ParticleTrail : MonoBehaviour
    {
        [Tooltip("Particles to emit each frame when not scaling by distance.")]
        [SerializeField, Min(0f)]
        float particlesPerFrame = 1f;

        [Tooltip("Scale emission by how far this transform moved this frame.")]
        [SerializeField]
        bool scaleByDistanceMoved = true;

        [Tooltip("Particles emitted per world-unit of travel when Scale By Distance Moved is on.")]
        [SerializeField, Min(0f)]
        float particlesPerUnit = 20f;

        [Tooltip("Only emit while the left mouse button is held.")]
        [SerializeField]
        bool requireLeftMouseButton;

        [Tooltip("Ignore travel shorter than this (world units) when scaling by distance.")]
        [SerializeField, Min(0f)]
        float distanceDeadzone;

        ParticleSystem _particles;
        Vector3 _previousPosition;
        bool _hasPreviousPosition;
        float _emitAccumulator;

        public float ParticlesPerFrame
        {
            get => particlesPerFrame;
            set => particlesPerFrame = Mathf.Max(0f, value);
        }

        public bool RequireLeftMouseButton
        {
            get => requireLeftMouseButton;
            set => requireLeftMouseButton = value;
        }

        public bool ScaleByDistanceMoved
        {
            get => scaleByDistanceMoved;
            set => scaleByDistanceMoved = value;
        }

        public float ParticlesPerUnit
        {
            get => particlesPerUnit;
            set => particlesPerUnit = Mathf.Max(0f, value);
        }

        public float DistanceDeadzone
        {
            get => distanceDeadzone;
            set => distanceDeadzone = Mathf.Max(0f, value);
        }

        void Awake()
        {
            _particles = GetComponent<ParticleSystem>();
        }

        void OnEnable()
        {
            _previousPosition = transform.position;
            _hasPreviousPosition = true;
            _emitAccumulator = 0f;

            if(_particles != null && !_particles.isPlaying)
            {
                _particles.Play();
            }
        }

        void LateUpdate()
        {
            if(_particles == null)
            {
                return;
            }

            Vector3 currentPosition = transform.position;
            float distanceMoved = 0f;
            if(_hasPreviousPosition)
            {
                distanceMoved = Vector3.Distance(currentPosition, _previousPosition);
            }

            _previousPosition = currentPosition;
            _hasPreviousPosition = true;

            if(requireLeftMouseButton && !IsLeftMouseHeld())
            {
                return;
            }

            float emitAmount;
            if(scaleByDistanceMoved)
            {
                float effectiveDistance = distanceMoved > distanceDeadzone ? distanceMoved : 0f;
                emitAmount = effectiveDistance * particlesPerUnit;
            }
            else
            {
                emitAmount = particlesPerFrame;
            }

            if(emitAmount <= 0f)
            {
                return;
            }

            _emitAccumulator += emitAmount;
            int count = Mathf.FloorToInt(_emitAccumulator);
            if(count <= 0)
            {
                return;
            }

            _emitAccumulator -= count;
            _particles.Emit(count);
        }

        static bool IsLeftMouseHeld()
        {
#if ENABLE_INPUT_SYSTEM
            if(UnityEngine.InputSystem.Mouse.current != null)
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.isPressed;
            }
#endif
            return Input.GetMouseButton(0);
        }
    }
}
