// Stand-in for URP's per-camera settings component (no URP renderer runs here): it holds what the code sets.
namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption
    {
        On,
        UsePipelineSettings,
    }

    [DisallowMultipleComponent]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        // A property, not a field: Subscene sets it by reflection through GetProperty("volumeLayerMask").
        public LayerMask volumeLayerMask { get; set; } = 1;

        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added to its GameObject if it has none.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
