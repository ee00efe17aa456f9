/*
 * Each LateUpdate decides whether to emit from the emitting flag and, optionally, the left mouse
 * button. When emitting, it samples a position from the subclass and appends it once it is far
 * enough from the last point. It then trims the oldest points to the cap and hands the list to the
 * subclass renderer. Subclasses supply sampling, spacing and rendering through the abstract
 * members and read the shared list through Points.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torrirex.common
{
    /// <summary>
    /// Shared sampling and mouse-button gating logic for trails that follow the cursor.
    /// </summary>
    public abstract class LineTrailBase : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("When off, the trail stops growing (existing points remain unless Clear When Not Emitting).")]
        private bool emitting = true;

        [SerializeField, Tooltip("Only grow the trail while the left mouse button is held.")]
        private bool requireLeftMouseButton;

        [SerializeField, Min(2)]
        private int maxPoints = 128;

        [SerializeField, Tooltip("Clear all points when emission stops (e.g. mouse released).")]
        private bool clearWhenNotEmitting;

        [SerializeField]
        private Color color = Color.white;

        private readonly List<Vector3> _points = new(128);
        /// <summary>
        /// Starts true, so with clearing enabled a trail that is not emitting on its first frame is
        /// cleared once. After that, Clear runs only on the change from emitting to not emitting.
        /// </summary>
        private bool _wasEmitting = true;

        protected abstract float MinVertexDistance { get; }

        protected IReadOnlyList<Vector3> Points => _points;

        protected abstract Vector3 SamplePosition();

        protected abstract void EnsureRenderer();

        protected abstract void ApplyRenderer(bool forceEmpty);

        public bool Emitting { get => emitting; set => emitting = value; }

        public bool RequireLeftMouseButton { get => requireLeftMouseButton; set => requireLeftMouseButton = value; }

        public Color Color { get => color; set => color = value; }

        public void Clear()
        {
            _points.Clear();
            ApplyRenderer(true);
        }

        protected virtual void OnEnable()
        {
            EnsureRenderer();
            _wasEmitting = true;
        }

        protected virtual void OnDisable()
        {
            if (clearWhenNotEmitting)
            {
                Clear();
            }
        }

        protected virtual void LateUpdate()
        {
            bool shouldEmit = emitting && (!requireLeftMouseButton || IsLeftMouseHeld());

            if (!shouldEmit)
            {
                // Clearing only on the frame emission stops avoids clearing again every frame;
                // otherwise the existing points stay drawn.
                if (clearWhenNotEmitting && _wasEmitting)
                {
                    Clear();
                }
                else
                {
                    ApplyRenderer(false);
                }

                _wasEmitting = false;
                return;
            }

            _wasEmitting = true;
            Vector3 sample = SamplePosition();

            // A sample is added only once it is MinVertexDistance from the last point. With 0.05,
            // a move of 0.03 is skipped until the gap reaches 0.05.
            if (_points.Count == 0 || Distance(_points[^1], sample) >= MinVertexDistance)
            {
                _points.Add(sample);
            }

            // Oldest points drop first, so the trail keeps its newest maxPoints samples.
            while (_points.Count > maxPoints)
            {
                _points.RemoveAt(0);
            }

            ApplyRenderer(false);
        }

        protected static float Distance(Vector3 a, Vector3 b) => Vector3.Distance(a, b);

        protected static bool IsLeftMouseHeld()
        {
            if (Mouse.current != null)
            {
                return Mouse.current.leftButton.isPressed;
            }

            // Falls back to the legacy input manager when the Input System reports no mouse.
            return Input.GetMouseButton(0);
        }

        protected static void DestroyUtil(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            // Destroy is deferred and meant for play mode, so DestroyImmediate is used outside it.
            if (Application.isPlaying)
            {
                Destroy(obj);
            }
            else
            {
                DestroyImmediate(obj);
            }
        }
    }
}
