/*
 * Fits a backdrop quad to an orthographic camera's view and places it just behind a slab,
 * optionally putting a texture on it through a property block. OnEnable, LateUpdate and SetTexture
 * all lead into Sync, which reads the camera size, camera position and slab depth, remembers them,
 * and in play mode skips the work when nothing has changed.
 */
using torrirex.common;
using UnityEngine;

namespace Sketches
{
    [ExecuteAlways]
    public sealed class CropBackdropQuad : MonoBehaviour
    {
        static readonly int BaseMapId = Shader.PropertyToID("_BaseMap");
        static readonly int BaseMapStId = Shader.PropertyToID("_BaseMap_ST");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        [SerializeField] CropBoundaryColliders boundaries;
        [SerializeField] MeshRenderer meshRenderer;
        [SerializeField]
        [Tooltip("World-space gap past the back of the fluid slab (along +Z).")]
        [Min(0f)] float behindSlab = 0.05f;
        [SerializeField] bool flipVertical = true;
        [SerializeField] Texture texture;

        /// <summary>
        /// Reused across calls and created lazily the first time a texture is bound.
        /// </summary>
        MaterialPropertyBlock _block;
        /// <summary>
        /// Last applied values; in play mode Sync returns early when all four match the current
        /// ones.
        /// </summary>
        Vector2 _lastSize;
        Vector2 _lastCenter;
        float _lastSlab;
        Texture _lastTexture;

        void Reset()
        {
            boundaries = GetComponentInParent<CropBoundaryColliders>();
            meshRenderer = GetComponent<MeshRenderer>();
        }

        void OnEnable() => Sync();

        void LateUpdate() => Sync();

        public void SetTexture(Texture tex)
        {
            texture = tex;
            Sync();
        }

        public void Sync()
        {
            if (boundaries == null)
                boundaries = GetComponentInParent<CropBoundaryColliders>();
            if (meshRenderer == null)
                meshRenderer = GetComponent<MeshRenderer>();

            // Falls back to any child camera, inactive ones included, when the boundaries
            // component exposes none; only orthographic cameras are handled.
            var cam = boundaries != null ? boundaries.ViewCamera : null;
            if (cam == null && boundaries != null)
                cam = boundaries.GetComponentInChildren<Camera>(true);
            if (cam == null || meshRenderer == null || !cam.orthographic)
                return;

            float height = cam.orthographicSize * 2f;
            // A render texture's own aspect wins over the camera's: orthographicSize 5 with a
            // 1920×1080 target gives height 10 and width about 17.78.
            float aspect = cam.targetTexture != null
                ? (float)cam.targetTexture.width / cam.targetTexture.height
                : cam.aspect;
            float width = height * aspect;
            var size = new Vector2(width, height);
            if (size.x <= 0f || size.y <= 0f)
                return;

            var center = new Vector2(cam.transform.localPosition.x, cam.transform.localPosition.y);
            float slab = boundaries.SlabDepth;
            // The early-out applies only while playing, so in the editor every call rewrites the
            // transform and the block.
            if (size == _lastSize && center == _lastCenter && Mathf.Approximately(slab, _lastSlab) && texture == _lastTexture && Application.isPlaying)
                return;

            _lastSize = size;
            _lastCenter = center;
            _lastSlab = slab;
            _lastTexture = texture;

            var t = transform;
            // Z puts the quad past the slab's back face: slab 1 and behindSlab 0.05 give z 0.55.
            t.localPosition = new Vector3(center.x, center.y, slab * 0.5f + behindSlab);
            t.localRotation = Quaternion.identity;
            t.localScale = new Vector3(size.x, size.y, 1f);

            // With no texture the transform is still fitted, but the renderer's block is left as
            // it was.
            if (texture == null)
                return;

            if (_block == null)
                _block = new MaterialPropertyBlock();
            // Read first so that other values already on the renderer's block survive.
            meshRenderer.GetPropertyBlock(_block);
            // _ST holds tiling in xy and offset in zw; a y tiling of −1 with an offset of 1 maps v
            // to 1 − v.
            var st = flipVertical ? new Vector4(1f, -1f, 0f, 1f) : new Vector4(1f, 1f, 0f, 0f);
            _block.SetTexture(BaseMapId, texture);
            _block.SetVector(BaseMapStId, st);
            // The same texture goes under both names, so shaders that use either property pick it
            // up.
            _block.SetTexture(MainTexId, texture);
            meshRenderer.SetPropertyBlock(_block);
        }
    }
}
