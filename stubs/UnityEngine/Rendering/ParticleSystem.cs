// Stand-in for Unity's ParticleSystem: no simulation beyond straight-line motion; it keeps the particles emitted so a run can count and read them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>Lifetime of particles emitted without EmitParams (Unity's default).</summary>
        const float DefaultLifetime = 5f;

        // Emitted particles with their emission time; a particle is alive while Time.time - born < its lifetime.
        List<Particle> _particles = new List<Particle>();

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public int particleCount
        {
            get
            {
                Prune();
                return _particles.Count;
            }
        }

        /// <summary>Emits count particles at the system's position (shape: a point), at rest.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                _particles.Add(new Particle { position = transform.position, startLifetime = DefaultLifetime, born = Time.time });
        }

        /// <summary>Emits count particles with the values the params set (world space), the defaults for the rest.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++)
                _particles.Add(new Particle
                {
                    position = emitParams.hasPosition ? emitParams.position : transform.position,
                    velocity = emitParams.velocity,
                    startLifetime = emitParams.hasLifetime ? emitParams.startLifetime : DefaultLifetime,
                    born = Time.time,
                });
        }

        /// <summary>Copies the live particles (positions advanced along their velocity) and returns how many.</summary>
        public int GetParticles(Particle[] particles)
        {
            Prune();
            int n = Math.Min(particles.Length, _particles.Count);
            for (int i = 0; i < n; i++)
            {
                var p = _particles[i];
                float age = Time.time - p.born;
                p.position += p.velocity * age;
                particles[i] = p;
            }
            return n;
        }

        void Prune() => _particles.RemoveAll(p => Time.time - p.born >= p.startLifetime);

        public struct Particle
        {
            internal float born;
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
        }

        public struct EmitParams
        {
            Vector3 _position;
            float _startLifetime;
            internal bool hasPosition, hasLifetime;

            public Vector3 position { get => _position; set { _position = value; hasPosition = true; } }
            public Vector3 velocity { get; set; }
            public float startLifetime { get => _startLifetime; set { _startLifetime = value; hasLifetime = true; } }
            // Set by the project's callers; no particle size is kept or drawn here.
            public float startSize { get; set; }
            public bool applyShapeToPosition { get; set; }
        }
    }
}
