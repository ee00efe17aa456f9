/*
 * Shows the source output on a flat quad and maps pointer input by intersecting a sampling-camera
 * ray with the quad's plane. The quad transform and quadSize define the rectangle, and edgeMode
 * decides what happens to hits outside it. Binding writes into a MaterialPropertyBlock, and
 * clearing sets the renderer's block to null, which also drops overrides set elsewhere. Outside
 * play mode a refresh always clears, so the editor shows the renderer's own material. The
 * selection gizmo outlines the rectangle used for mapping.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace torrirex.common
{
    /// <summary>
    /// Scene-quad display: raycast a background quad, map hits into the source RT, and refresh its renderers.
    /// Quad transform + quad size define the plane; both must be up to date for gizmos and UV.
    /// Assign <see cref="SubsceneDisplayBase.SourceCamera"/> (or a <see cref="Subscene"/> source); RT comes from
    /// <see cref="SubsceneCamera.OutputTexture"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public class SubsceneQuadDisplay : SubsceneDisplayBase
    {
        [SerializeField]
        [Tooltip("Renderer that receives the source RT when Bind Source Texture is on. Defaults to this object's MeshRenderer.")]
        Renderer targetRenderer;

        [SerializeField]
        [Tooltip("Transform of the display quad (Unity Quad mesh in local XY). Defaults to this object.")]
        Transform quad;

        /// <summary>
        /// The gizmo clamps each axis to at least 0.01, but the mapping receives this value
        /// unchanged.
        /// </summary>
        [SerializeField]
        [Tooltip("Local-space width/height of the display (Unity default Quad = 1,1).")]
        Vector2 quadSize = Vector2.one;

        /// <summary>
        /// Applied by TryAcceptQuadUv after the plane hit is found.
        /// </summary>
        [SerializeField]
        [Tooltip("Require Inside: ignore plane hits outside the quad.\nClamp To Edges: map outside hits onto the source border.\nAllow Outside: forward unclamped UV (may be < 0 or > 1).")]
        QuadEdgeMode edgeMode;

        [SerializeField]
        [Min(0.01f)]
        float maxDistance = 100f;

        /// <summary>
        /// Kept between refreshes and dropped whenever the override is cleared.
        /// </summary>
        MaterialPropertyBlock _propertyBlock;

        /// <summary>How the main camera ray maps onto the quad plane when raycasting for input.</summary>
        public QuadEdgeMode EdgeMode
        {
            get { return edgeMode; }
            set { edgeMode = value; }
        }

        void Reset()
        {
            quad = transform;
            targetRenderer = GetComponent<Renderer>();
            quadSize = DisplayCoordMap.DefaultUnityQuadSize(transform);
        }

        /// <summary>
        /// Defaults are filled before base.OnEnable because the base calls RefreshFromSource, which
        /// needs targetRenderer.
        /// </summary>
        protected override void OnEnable()
        {
            if (quad == null) quad = transform;
            if (targetRenderer == null) targetRenderer = GetComponent<Renderer>();
            base.OnEnable();
        }

        /// <summary>
        /// Without a renderer, the method returns before any clearing, so nothing is touched.
        /// </summary>
        public override void RefreshFromSource()
        {
            if (targetRenderer == null)
            {
                return;
            }

            // The base class is ExecuteAlways, so this also runs in edit mode, where the override
            // is removed.
            if (!Application.isPlaying)
            {
                ClearTextureOverride(targetRenderer);
                return;
            }

            var cam = SourceCamera;
            if (!BindSourceTexture || cam == null)
            {
                ClearTextureOverride(targetRenderer);
                return;
            }

            ApplyTexture(targetRenderer, cam.OutputTexture);
        }

        /// <inheritdoc cref="SubsceneDisplayBase.ResolveParentSubscene" />
        public override Subscene ResolveParentSubscene()
        {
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
        /// Sampling camera → one ray → quad hit → source pixel.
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

            // Falls back to this transform if quad was cleared after enable.
            var quadTransform = quad != null ? quad : transform;
            var samplingCamera = GetSamplingCamera();
            if (samplingCamera == null)
            {
                return false;
            }

            // Ray hit-test: ScreenPointToRay → quad plane → UV.
            if (!DisplayCoordMap.TryMapQuad(
                    samplingCamera,
                    screenPosition,
                    quadTransform,
                    quadSize,
                    maxDistance,
                    out var planeUv,
                    out isInside))
            {
                return false;
            }

            // TryAcceptQuadUv may reject the hit or adjust planeUv for edgeMode. isInside keeps
            // the plane test's result, so a clamped outside hit still gives a position here but is
            // dropped by Raycast.
            if (!DisplayCoordMap.TryAcceptQuadUv(ref planeUv, isInside, edgeMode))
            {
                return false;
            }

            // UV is converted against the output texture's size.
            sourcePosition = DisplayCoordMap.UvToSourcePixels(planeUv, sourceCamera.OutputTexture);
            return true;
        }

        /// <summary>
        /// Reads the existing block first so other properties in it survive.
        /// </summary>
        void ApplyTexture(Renderer renderer, Texture texture)
        {
            _propertyBlock ??= new MaterialPropertyBlock();
            renderer.GetPropertyBlock(_propertyBlock);
            if (texture != null)
            {
                _propertyBlock.SetCompatibleMainTexture(texture);
                renderer.SetPropertyBlock(_propertyBlock);
            }
            else
            {
                ClearTextureOverride(renderer);
            }
        }

        /// <summary>
        /// A null block removes every property override on the renderer, not just the texture.
        /// </summary>
        void ClearTextureOverride(Renderer renderer)
        {
            renderer.SetPropertyBlock(null);
            _propertyBlock = null;
        }

        /// <summary>
        /// Draws the rectangle at local z = 0 in the quad's space; for quadSize (2,1) the corners
        /// are at x ±1 and y ±0.5.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            var quadTransform = quad != null ? quad : transform;
            Gizmos.color = new Color(0.25f, 0.85f, 1f, 0.95f);
            Gizmos.matrix = quadTransform.localToWorldMatrix;
            var hw = 0.5f * Mathf.Max(0.01f, quadSize.x);
            var hh = 0.5f * Mathf.Max(0.01f, quadSize.y);
            var bl = new Vector3(-hw, -hh, 0f);
            var br = new Vector3(hw, -hh, 0f);
            var tr = new Vector3(hw, hh, 0f);
            var tl = new Vector3(-hw, hh, 0f);
            Gizmos.DrawLine(bl, br);
            Gizmos.DrawLine(br, tr);
            Gizmos.DrawLine(tr, tl);
            Gizmos.DrawLine(tl, bl);
        }
    }
}
