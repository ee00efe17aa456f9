/*
 * Shows the source camera's output on a mesh renderer and maps pointer positions through the
 * texture coordinate of a MeshCollider hit. Binding writes the texture into a
 * MaterialPropertyBlock on one renderer at a time. That renderer's earlier block is saved on first
 * bind and restored when the override is released on disable, destroy, a missing texture, binding
 * turned off, or no camera. Screen mapping casts a sampling-camera ray, looks up the hit UV
 * through DisplayCoordMap and converts it to source pixels; any successful hit counts as inside.
 */
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// World-space mesh display: raycast a <see cref="MeshCollider"/>, read UV, map it into the source RT, and refresh its renderers.
    /// Assign <see cref="SubsceneDisplayBase.SourceCamera"/> (or a <see cref="Subscene"/> source); RT comes from
    /// <see cref="SubsceneCamera.OutputTexture"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public class SubsceneMeshDisplay : SubsceneDisplayBase
    {
        /// <summary>
        /// Filled from this object in Reset and again in OnEnable if still empty.
        /// </summary>
        [SerializeField]
        [Tooltip("MeshCollider to raycast. Defaults to one on this object.")]
        MeshCollider target;

        [SerializeField]
        [Tooltip("Receives the source RT when Bind Source Texture is on. Defaults to a MeshRenderer on this object.")]
        Renderer targetRenderer;

        /// <summary>
        /// Passed as the ray length to the mesh hit test.
        /// </summary>
        [SerializeField]
        [Min(0.01f)]
        float maxDistance = 100f;

        MaterialPropertyBlock _propertyBlock;
        /// <summary>
        /// Snapshot of the bound renderer's block, taken on first bind and written back by
        /// ReleaseTextureOverride.
        /// </summary>
        MaterialPropertyBlock _previousPropertyBlock;
        /// <summary>
        /// The renderer currently holding the override; binding a different one restores the old
        /// renderer first.
        /// </summary>
        Renderer _boundRenderer;

        void Reset()
        {
            target = GetComponent<MeshCollider>();
            targetRenderer = GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Defaults are filled before base.OnEnable because the base calls RefreshFromSource, which
        /// needs targetRenderer.
        /// </summary>
        protected override void OnEnable()
        {
            if (target == null) target = GetComponent<MeshCollider>();
            if (targetRenderer == null) targetRenderer = GetComponent<MeshRenderer>();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            ReleaseTextureOverride();
            base.OnDisable();
        }

        void OnDestroy()
        {
            ReleaseTextureOverride();
        }

        /// <summary>
        /// Every path that does not bind releases the override, so the renderer returns to its
        /// state before binding.
        /// </summary>
        public override void RefreshFromSource()
        {
            if (targetRenderer == null)
            {
                ReleaseTextureOverride();
                return;
            }

            var cam = SourceCamera;
            if (!BindSourceTexture || cam == null)
            {
                ReleaseTextureOverride();
                return;
            }

            ApplyTexture(targetRenderer, cam.OutputTexture);
        }

        /// <inheritdoc cref="SubsceneDisplayBase.ResolveParentSubscene" />
        public override Subscene ResolveParentSubscene()
        {
            // Returns the subscene containing this display only when it differs from the source
            // camera's subscene; a display inside the subscene it shows yields null.
            var containing = this.ContainingSubscene();
            var source = SourceCamera;
            var targetSubscene = source != null ? source.ContainingSubscene : null;
            return containing != null && containing != targetSubscene
                ? containing
                : null;
        }

        public override Camera GetSamplingCamera()
        {
            return this.GetCamera();
        }

        /// <inheritdoc cref="SubsceneDisplayBase.TryMapScreenPosition" />
        /// <remarks>
        /// Sampling camera → one ray → mesh hit → UV → RT pixel.
        /// </remarks>
        public override bool TryMapScreenPosition(
            Vector2 screenPosition,
            out Vector2 sourcePosition,
            out bool isInside)
        {
            sourcePosition = default;
            isInside = false;

            var sourceCamera = SourceCamera;
            if (sourceCamera == null || sourceCamera.Camera == null
                || sourceCamera.IsTopLevel || sourceCamera.OutputTexture == null)
            {
                return false;
            }

            var samplingCamera = GetSamplingCamera();
            if (samplingCamera == null)
            {
                return false;
            }

            // The ray is built in the sampling camera's screen space, so screenPosition must be in
            // that camera's pixels.
            var worldRay = samplingCamera.ScreenPointToRay(screenPosition);
            // The hit test falls back to any Renderer on this object, while texture binding uses
            // only targetRenderer.
            var textureRenderer = targetRenderer != null ? targetRenderer : GetComponent<Renderer>();
            if (!DisplayCoordMap.TryMapMeshTextureUv(
                    target,
                    worldRay,
                    maxDistance,
                    textureRenderer,
                    sourceCamera.OutputTexture,
                    out _,
                    out var pixelUv))
            {
                return false;
            }

            sourcePosition = DisplayCoordMap.UvToSourcePixels(pixelUv, sourceCamera.OutputTexture);
            // No edge mode here: a ray that misses the mesh returns false, so inside is the only
            // success state.
            isInside = true;
            return true;
        }

        void ApplyTexture(Renderer renderer, Texture texture)
        {
            if (texture == null)
            {
                ReleaseTextureOverride();
                return;
            }

            // The snapshot is taken only on first bind to a renderer, so a restore gives the state
            // before the first bind, not before the latest refresh.
            if (_boundRenderer != renderer)
            {
                ReleaseTextureOverride();
                _boundRenderer = renderer;
                _previousPropertyBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(_previousPropertyBlock);
            }

            _propertyBlock ??= new MaterialPropertyBlock();
            // Reads the current block before setting the texture so other properties already in it
            // are kept.
            renderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetCompatibleMainTexture(texture);
            renderer.SetPropertyBlock(_propertyBlock);
        }

        /// <summary>
        /// Clearing _propertyBlock makes the next bind start from a fresh block.
        /// </summary>
        void ReleaseTextureOverride()
        {
            if (_boundRenderer != null)
            {
                _boundRenderer.SetPropertyBlock(_previousPropertyBlock);
            }

            _boundRenderer = null;
            _previousPropertyBlock = null;
            _propertyBlock = null;
        }
    }
}
