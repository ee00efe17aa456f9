/*
 * Fits a set of named box-collider walls around the part of an orthographic camera's view that a
 * crop RectTransform covers on an overlay display. TryGetCropUvRect turns the crop's world corners
 * into 0–1 coordinates over the display's target rect. SyncBoundaryColliders scales those
 * coordinates by the camera frustum to size and place Left, Right, Bottom and Top walls, plus
 * optional Front and Back caps, under boundaryRoot. LateUpdate rebuilds only when the crop
 * changes, while the SlabDepth and EnableDepthCaps setters rebuild at once. InteriorSize and
 * InteriorCenterOffset expose the resulting world-space opening to other scripts.
 */
using torrirex.common;
using UnityEngine;
using UnityEngine.UI;

namespace Sketches
{
    /// <summary>
    /// Rebuilds the boundary walls around the crop window seen through the overlay.
    /// The crop is measured against the overlay display's target rect so the colliders match the visible image.
    /// Works in Edit Mode and Play Mode.
    /// </summary>
    [ExecuteAlways]
    public sealed class CropBoundaryColliders : MonoBehaviour
    {
        [SerializeField] private Camera viewCamera;
        [SerializeField] private Transform boundaryRoot;
        /// <summary>
        /// Thickness in world units of every wall; each wall sits fully outside the interior, with
        /// its center half this distance past the edge.
        /// </summary>
        [SerializeField] private float wallThickness = 16f;

        /// <summary>
        /// Depth of the fluid slab along the camera view axis (Z), for 3D simulation. Front/Back cap walls are placed at
        /// +/- half this. Driven by ComputerFluidSetup.
        /// </summary>
        [Tooltip("Depth of the fluid slab along the camera view axis (Z), for 3D simulation. Front/Back cap walls are placed at +/- half this. Driven by ComputerFluidSetup.")]
        [Min(0.01f)][SerializeField] private float slabDepth = 1.5f;

        [SerializeField] private bool enableDepthCaps = true;

        [SerializeField] private SubsceneUIDisplay overlayDisplay;
        /// <summary>
        /// Its world corners, measured against the overlay target's rect, define the crop; if it or
        /// the overlay target is missing, the full camera view is used.
        /// </summary>
        [SerializeField] private RectTransform cropRect;

        public Camera ViewCamera => viewCamera;
        public Transform BoundaryRoot => boundaryRoot;
        /// <summary>
        /// Clamps to the same 0.01 minimum as the serialized field and resyncs only when the
        /// clamped value actually changes, so setting the same depth again does no work.
        /// </summary>
        public float SlabDepth { get => slabDepth; set { float clamped = Mathf.Max(0.01f, value); if (Mathf.Approximately(clamped, slabDepth)) return; slabDepth = clamped; SyncBoundaryColliders(); } }
        public bool EnableDepthCaps { get => enableDepthCaps; set { if (enableDepthCaps == value) return; enableDepthCaps = value; SyncBoundaryColliders(); } }

        /// <summary>World size of the crop window inside far walls.</summary>
        public Vector2 InteriorSize { get; private set; }

        /// <summary>Offset of the crop center from the camera optical axis (world X/Y).</summary>
        public Vector2 InteriorCenterOffset { get; private set; }

        /// <summary>
        /// Crop last applied by SyncBoundaryColliders; LateUpdate compares against it to skip
        /// rebuilding on frames where nothing moved.
        /// </summary>
        private Rect _lastUvRect;

        private void Reset()
        {
            viewCamera = GetComponentInChildren<Camera>(true);
            boundaryRoot = transform.Find("BoundaryColliders");
            overlayDisplay = FindAnyObjectByType<SubsceneUIDisplay>();
        }

        private void Awake()
        {
            SyncBoundaryColliders();
        }

        /// <summary>
        /// A failed crop lookup never triggers a rebuild here, so the walls keep their last layout
        /// until a valid, different crop appears.
        /// </summary>
        private void LateUpdate()
        {
            Rect uv;
            if (TryGetCropUvRect(out uv) && uv != _lastUvRect)
                SyncBoundaryColliders();
        }

        [ContextMenu("Sync Boundary Colliders")]
        public void SyncBoundaryColliders()
        {
            if (viewCamera == null)
                viewCamera = GetComponentInChildren<Camera>(true);
            if (boundaryRoot == null)
                boundaryRoot = transform.Find("BoundaryColliders");
            // Only orthographic cameras are handled, since the frustum size below comes from
            // orthographicSize.
            if (viewCamera == null || boundaryRoot == null || !viewCamera.orthographic)
                return;

            float frustumHeight = viewCamera.orthographicSize * 2f;
            // A render texture's own proportions override the camera aspect, because the crop is
            // measured over the image the camera renders into.
            float aspect = viewCamera.targetTexture != null
                ? (float)viewCamera.targetTexture.width / viewCamera.targetTexture.height
                : viewCamera.aspect;
            float frustumWidth = frustumHeight * aspect;

            Rect uv;
            // Falls back to the whole frustum when no crop can be measured.
            if (!TryGetCropUvRect(out uv))
                uv = new Rect(0f, 0f, 1f, 1f);

            _lastUvRect = uv;

            // Example: orthographicSize 5 and aspect 16:9 give a 17.78 by 10 frustum; a uv rect
            // from (0.5, 0) to (1, 1) gives an 8.89 by 10 interior with a center offset of (0.75 −
            // 0.5) × 17.78 = 4.44 on X and 0 on Y.
            float interiorWidth = uv.width * frustumWidth;
            float interiorHeight = uv.height * frustumHeight;
            float halfWall = wallThickness * 0.5f;

            InteriorSize = new Vector2(interiorWidth, interiorHeight);
            InteriorCenterOffset = new Vector2(
                (uv.center.x - 0.5f) * frustumWidth,
                (uv.center.y - 0.5f) * frustumHeight);

            // Moves the wall root to the crop center beside the camera, so all walls below are
            // laid out symmetrically around the local origin; Z is pinned to 0 so the slab is
            // centered there.
            boundaryRoot.localPosition = new Vector3(
                viewCamera.transform.localPosition.x + InteriorCenterOffset.x,
                viewCamera.transform.localPosition.y + InteriorCenterOffset.y,
                0f);

            // XY rectangle from UV crop. Caps are optional (enableDepthCaps); Left/Right/Bottom/Top always present.
            float halfSlab = slabDepth * 0.5f;
            // With caps, the side walls reach halfSlab + wallThickness each way, exactly to the
            // outer faces of the Front and Back caps; without caps, they keep a fixed depth of two
            // wall thicknesses.
            float zSpan = enableDepthCaps ? slabDepth + wallThickness * 2f : wallThickness * 2f;
            // Left and Right are two wall thicknesses taller than the interior so they cover the
            // corners, which lets Top and Bottom span just the interior width.
            ConfigureWall("Left", new Vector3(-interiorWidth * 0.5f - halfWall, 0f, 0f),
                new Vector3(wallThickness, interiorHeight + wallThickness * 2f, zSpan));
            ConfigureWall("Right", new Vector3(interiorWidth * 0.5f + halfWall, 0f, 0f),
                new Vector3(wallThickness, interiorHeight + wallThickness * 2f, zSpan));
            ConfigureWall("Bottom", new Vector3(0f, -interiorHeight * 0.5f - halfWall, 0f),
                new Vector3(interiorWidth, wallThickness, zSpan));
            ConfigureWall("Top", new Vector3(0f, interiorHeight * 0.5f + halfWall, 0f),
                new Vector3(interiorWidth, wallThickness, zSpan));

            // Caps are toggled before they are configured, so disabling caps hides them but leaves
            // their last size untouched.
            SetWallActive("Back", enableDepthCaps);
            SetWallActive("Front", enableDepthCaps);
            if (enableDepthCaps)
            {
                // Caps sit just outside ±halfSlab and are wide and tall enough to overlap all four
                // side walls.
                ConfigureWall("Back", new Vector3(0f, 0f, halfSlab + halfWall),
                    new Vector3(interiorWidth + wallThickness * 2f, interiorHeight + wallThickness * 2f, wallThickness));
                ConfigureWall("Front", new Vector3(0f, 0f, -halfSlab - halfWall),
                    new Vector3(interiorWidth + wallThickness * 2f, interiorHeight + wallThickness * 2f, wallThickness));
            }
        }

        /// <summary>
        /// UV rect of the crop window over the overlay display's target rect.
        /// </summary>
        public bool TryGetCropUvRect(out Rect uv)
        {
            uv = default;

            RectTransform displayRect = overlayDisplay != null && overlayDisplay.target != null
                ? overlayDisplay.target.rectTransform
                : null;
            if (cropRect == null || displayRect == null)
                return false;

            Rect displayLocalRect = displayRect.rect;
            // Guards the divisions below against a collapsed display rect.
            if (displayLocalRect.width <= 0f || displayLocalRect.height <= 0f)
                return false;

            Vector3[] corners = new Vector3[4];
            cropRect.GetWorldCorners(corners);

            // GetWorldCorners yields bottom-left, top-left, top-right and bottom-right, so indices
            // 0 and 2 are the min and max corners; converting them into the display's local space
            // removes canvas scale and position from the result.
            Vector2 localMin = displayRect.InverseTransformPoint(corners[0]);
            Vector2 localMax = displayRect.InverseTransformPoint(corners[2]);

            // Example: a display rect starting at x −50 with width 100 and a crop min at x −25
            // gives uv x 0.25; a crop that extends past the display yields values outside 0–1.
            uv = Rect.MinMaxRect(
                (localMin.x - displayLocalRect.xMin) / displayLocalRect.width,
                (localMin.y - displayLocalRect.yMin) / displayLocalRect.height,
                (localMax.x - displayLocalRect.xMin) / displayLocalRect.width,
                (localMax.y - displayLocalRect.yMin) / displayLocalRect.height);
            return true;
        }

        private void SetWallActive(string wallName, bool active)
        {
            Transform wall = boundaryRoot.Find(wallName);
            if (wall != null && wall.gameObject.activeSelf != active)
                wall.gameObject.SetActive(active);
        }

        /// <summary>
        /// Walls are found by child name; one that is missing or has no BoxCollider is skipped
        /// silently. Its transform is reset so the collider size alone sets the wall's extent in
        /// boundaryRoot space.
        /// </summary>
        private void ConfigureWall(string wallName, Vector3 localPosition, Vector3 size)
        {
            Transform wall = boundaryRoot.Find(wallName);
            if (wall == null || !wall.TryGetComponent(out BoxCollider boxCollider))
                return;

            wall.localPosition = localPosition;
            wall.localRotation = Quaternion.identity;
            wall.localScale = Vector3.one;
            boxCollider.center = Vector3.zero;
            boxCollider.size = size;
            boxCollider.isTrigger = false;
        }
    }
}
