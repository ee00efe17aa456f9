using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Sketches
{
    /// <summary>
    /// Parented quad that fills the parent camera's view with <see cref="hazeMaterial"/>.
    /// Place it as a child of a camera. Requires URP; enables the URP opaque texture on that camera
    /// so the material can read scene color.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class DreamcoreHeatHaze : MonoBehaviour
    {
        public Material hazeMaterial;
        public float distanceFromCamera = 0.35f;

        void LateUpdate()
        {
            // Looked up every frame, so reparenting under another camera takes effect at once.
            Camera cam = GetComponentInParent<Camera>();
            if (cam == null)
                return;
            var data = cam.GetUniversalAdditionalCameraData();
            // Forces the opaque texture on each frame, since the haze material reads scene color.
            if (data != null)
                data.requiresColorOption = CameraOverrideOption.On;

            // Kept at least 0.05 beyond the near plane so the quad is not clipped.
            float z = Mathf.Max(cam.nearClipPlane + 0.05f, distanceFromCamera);
            float halfFovRad = cam.fieldOfView * 0.5f * Mathf.Deg2Rad;
            // Example: a 60° FOV at z = 0.35 gives 2 * 0.35 * tan 30° ≈ 0.404 high. Width is that
            // times aspect.
            float viewH = 2f * z * Mathf.Tan(halfFovRad);
            transform.localPosition = new Vector3(0f, 0f, z);
            transform.localRotation = Quaternion.identity;
            transform.localScale = new Vector3(viewH * cam.aspect, viewH, 1f);

            var mr = GetComponent<MeshRenderer>();
            // sharedMaterial is used, so no per-renderer material copy is created.
            if (mr != null && hazeMaterial != null)
                mr.sharedMaterial = hazeMaterial;
        }
    }
}
