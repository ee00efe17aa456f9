/*
 * Shows the source output on a RawImage and maps pointer positions through the image's rect into
 * source pixels. The parent subscene is resolved from the image's canvas, and the sampling camera
 * is that canvas's world camera. Enabling needs a RawImage, from the field or from this object;
 * without one the base OnEnable is skipped, so there is no registration or refresh. Binding only
 * assigns the texture and never clears it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace torrirex.common
{
    /// <summary>
    /// RawImage UI display: map canvas/screen position into the source RT and show <see cref="SubsceneCamera.OutputTexture"/> on the RawImage.
    /// Assign <see cref="SubsceneDisplayBase.SourceCamera"/> or <see cref="SubsceneDisplayBase.SourceSubscene"/>.
    /// </summary>
    public class SubsceneUIDisplay : SubsceneDisplayBase
    {
        public RawImage target;

        /// <summary>
        /// Falls back to a RawImage on this object before the base enable runs RefreshFromSource.
        /// </summary>
        protected override void OnEnable()
        {
            if (target == null)
                target = GetComponent<RawImage>();

            if (target == null)
            {
                Debug.LogError("[SubsceneUIDisplay] Target RawImage not found.", this);
                return;
            }

            base.OnEnable();
        }

        public override void RefreshFromSource()
        {
            var cam = SourceCamera;

            // Returns without touching the image, so turning binding off leaves the last texture
            // in place.
            if (!BindSourceTexture || target == null || cam == null)
            {
                return;
            }

            target.texture = cam.OutputTexture;
        }

        /// <inheritdoc cref="SubsceneDisplayBase.ResolveParentSubscene" />
        public override Subscene ResolveParentSubscene()
        {
            return DisplayCoordMap.ResolveSubsceneFromCanvas(target != null ? target.canvas : null);
        }

        public override Camera GetSamplingCamera()
        {
            return target != null ? target.canvas?.worldCamera : null;
        }

        /// <inheritdoc cref="SubsceneDisplayBase.TryMapScreenPosition" />
        /// <remarks>
        /// Canvas event → rect-local UV → RT pixel.
        /// </remarks>
        public override bool TryMapScreenPosition(
            Vector2 screenPosition,
            out Vector2 sourcePosition,
            out bool isInside)
        {
            sourcePosition = default;
            isInside = false;

            var sourceCamera = SourceCamera;
            // Unlike the mesh and quad displays, the output texture is checked only after the rect
            // mapping succeeds.
            if (target == null || sourceCamera == null
                || sourceCamera.Camera == null || sourceCamera.IsTopLevel)
            {
                return false;
            }

            if (!DisplayCoordMap.TryMapRawImage(
                    target,
                    screenPosition,
                    out var rectUv,
                    out _,
                    out isInside))
            {
                return false;
            }

            // Both the rect mapping and this pixel conversion need the output texture, which is
            // read once here.
            var outputTexture = sourceCamera.OutputTexture;
            if (outputTexture == null)
            {
                return false;
            }

            sourcePosition = DisplayCoordMap.UvToSourcePixels(rectUv, outputTexture);
            return true;
        }
    }
}
