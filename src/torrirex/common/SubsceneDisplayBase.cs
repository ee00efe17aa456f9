/*
 * Shared base for components that show a subscene camera's output and route pointer input back
 * into that subscene. The source camera is set directly or taken from a Subscene field, and the
 * SourceCamera getter re-reads that field on every access. Enabling registers the display with its
 * source camera, pushes the texture through RefreshFromSource and requests camera priority
 * assignment for the scene; disabling unregisters it. Pointer raycasts map the screen position
 * through the subclass's TryMapScreenPosition. On an inside hit, they run each active
 * SubsceneRaycaster found under the source subscene with a new pointer event at the mapped
 * position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace torrirex.common
{
    /// <summary>
    /// Maps screen (or mouse) space onto a <see cref="SubsceneCamera"/> output RT and forwards work into the owning subscene.
    /// </summary>
    [ExecuteAlways]
    public abstract class SubsceneDisplayBase : MonoBehaviour, ISubsceneDisplay
    {
        /// <summary>
        /// When set, it wins over sourceCamera: ApplySourceSubscene overwrites the camera field
        /// from it.
        /// </summary>
        [SerializeField]
        [Tooltip("Optional. When set, Source Camera is filled from this subscene's SubsceneCamera.")]
        private Subscene sourceSubscene;

        [SerializeField]
        [TriInspector.Required]
        [Tooltip("Camera whose RT / mouse space this display maps into.")]
        private SubsceneCamera sourceCamera;

        [SerializeField]
        [Tooltip("When on, pushes SourceCamera.renderTexture onto the visual target. Turn off to keep cursor / UI mapping into the subscene while another system owns the pixels (e.g. Blitter, a hand-authored material).")]
        private bool bindSourceTexture = true;

        private bool HasSourceSubscene => sourceSubscene != null;

        /// <inheritdoc cref="ISubsceneDisplay.SourceSubscene" />
        public Subscene SourceSubscene
        {
            // Derived from the camera, not from sourceSubscene, and read without
            // ApplySourceSubscene, so it reflects the last resolved camera.
            get
            {
                return sourceCamera != null ? sourceCamera.ContainingSubscene : null;
            }
        }

        /// <inheritdoc cref="ISubsceneDisplay.SourceCamera" />
        public SubsceneCamera SourceCamera
        {
            // Has a side effect: when sourceSubscene is set, every read readies that subscene and
            // replaces sourceCamera.
            get
            {
                ApplySourceSubscene();
                return sourceCamera;
            }

            // Clearing sourceSubscene stops the next get from overwriting this value. Registration
            // only moves to the new camera on the next OnEnable.
            set
            {
                sourceSubscene = null;
                sourceCamera = value;
            }
        }

        /// <inheritdoc cref="ISubsceneDisplay.BindSourceTexture" />
        public bool BindSourceTexture
        {
            get { return bindSourceTexture; }
            // A change on an inactive component is not applied until OnEnable refreshes.
            set
            {
                if (bindSourceTexture == value) return;
                bindSourceTexture = value;
                if (isActiveAndEnabled)
                {
                    RefreshFromSource();
                }
            }
        }

        /// <summary>
        /// Readies the subscene before reading its camera.
        /// </summary>
        void ApplySourceSubscene()
        {
            if (sourceSubscene == null) return;

            sourceSubscene.EnsureReady();
            sourceCamera = sourceSubscene.SubsceneCamera;
        }

        /// <summary>
        /// The camera this display is registered with, kept so OnDisable and re-sync unregister
        /// from that camera even after SourceCamera has changed.
        /// </summary>
        SubsceneCamera _registeredSourceCamera;

        /// <summary>
        /// Registration runs before the null check. With no camera, it logs and skips both the
        /// texture refresh and the priority request.
        /// </summary>
        protected virtual void OnEnable()
        {
            ApplySourceSubscene();
            SyncSourceRegistration();
            if (sourceCamera == null)
            {
                Debug.LogError($"[{GetType().Name}] SourceCamera not assigned.", this);
                return;
            }

            RefreshFromSource();
            Subscene.RequestAssignCameraPriorities(gameObject.scene);
        }

        protected virtual void OnDisable()
        {
            _registeredSourceCamera?.UnregisterDisplay(this);
            _registeredSourceCamera = null;
        }

        /// <summary>
        /// Only changes registration when the camera differs, so repeated syncs against the same
        /// camera do not register twice.
        /// </summary>
        void SyncSourceRegistration()
        {
            var current = SourceCamera;
            if (_registeredSourceCamera == current) return;

            _registeredSourceCamera?.UnregisterDisplay(this);
            _registeredSourceCamera = current;
            _registeredSourceCamera?.RegisterDisplay(this);
        }

        /// <inheritdoc cref="ISubsceneDisplay.TryGetMousePositionInSourceSpace" />
        public bool TryGetMousePositionInSourceSpace(out Vector2 sourcePosition, out bool isInside)
        {
            // The cursor is read in the subscene that contains this display, then mapped through
            // the display. The method returns false if either step fails, and isInside is true
            // only when both report inside.
            var subscene = ResolveParentSubscene();
            if (!subscene.TryGetMousePosition(true, out var screenPosition, out var cursorInside))
            {
                sourcePosition = default;
                isInside = false;
                return false;
            }

            if (!TryMapScreenPosition(screenPosition, out sourcePosition, out var mappedInside))
            {
                isInside = false;
                return false;
            }

            // Inside only when the cursor is inside the parent subscene and
            // the display mapping also reports it inside.
            isInside = cursorInside && mappedInside;
            return true;
        }

        /// <inheritdoc cref="ISubsceneDisplay.Raycast" />
        /// <remarks>
        /// Outside the display mapping region: no events are forwarded into the subscene.
        /// Inside: maps to an RT pixel, then runs inner-canvas
        /// <see cref="BaseRaycaster"/> instances on that path with synthetic source pointer data.
        /// </remarks>
        public virtual void Raycast(
            PointerEventData eventData,
            List<RaycastResult> resultAppendList)
        {
            // Hits that map but fall outside, as the quad's clamp or allow-outside modes can
            // produce, forward nothing either.
            if (!TryMapScreenPosition(eventData.position, out var sourcePosition, out var isInside) || !isInside)
            {
                return;
            }

            ForwardRaycastIntoSource(sourcePosition, resultAppendList);
        }

        /// <summary>
        /// Each raycaster gets its own PointerEventData, with only the position set, so none sees
        /// changes another made. Results are appended in the order GetComponentsInChildren returns.
        /// </summary>
        protected void ForwardRaycastIntoSource(
            Vector2 sourcePosition,
            List<RaycastResult> resultAppendList)
        {
            var subscene = SourceSubscene;
            if (subscene == null)
            {
                return;
            }

            foreach (var raycaster in subscene.GetComponentsInChildren<SubsceneRaycaster>())
            {
                var sourcePointerEvent = new PointerEventData(EventSystem.current)
                {
                    position = sourcePosition,
                };
                raycaster.RaycastWithinSubscene(sourcePointerEvent, resultAppendList);
            }
        }

        /// <inheritdoc cref="ISubsceneDisplay.ResolveParentSubscene" />
        public abstract Subscene ResolveParentSubscene();

        /// <inheritdoc cref="ISubsceneDisplay.RefreshFromSource" />
        public abstract void RefreshFromSource();

        /// <inheritdoc cref="ISubsceneDisplay.GetSamplingCamera" />
        public abstract Camera GetSamplingCamera();

        /// <inheritdoc cref="ISubsceneDisplay.TryMapScreenPosition" />
        public abstract bool TryMapScreenPosition(Vector2 screenPosition, out Vector2 sourcePosition, out bool isInside);
    }
}
