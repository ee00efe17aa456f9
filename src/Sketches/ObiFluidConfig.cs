/*
 * Ties together the three fluid config components that RequireComponent forces onto the same
 * GameObject, and applies them in one call. Apply re-wires any empty references before each run,
 * then applies the blueprint's fluid properties, the collision material and the rendering in turn,
 * skipping any that are still missing.
 */
using Obi;
using UnityEngine;

namespace Sketches
{
    /// <summary>
    /// Wire siblings on a fluid GameObject. Apply refreshes Obi template assets only.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ObiFluidBlueprintConfig))]
    [RequireComponent(typeof(ObiFluidCollisionMaterialConfig))]
    [RequireComponent(typeof(ObiFluidRenderingConfig))]
    public sealed class ObiFluidConfig : MonoBehaviour
    {
        [SerializeField] ObiFluidBlueprintConfig blueprint;
        [SerializeField] ObiFluidCollisionMaterialConfig collisionMaterial;
        [SerializeField] ObiFluidRenderingConfig rendering;

        public ObiFluidBlueprintConfig Blueprint => blueprint;
        public ObiFluidCollisionMaterialConfig CollisionMaterial => collisionMaterial;
        public ObiFluidRenderingConfig Rendering => rendering;

        void Reset()
        {
            WireFromSameGameObject();
        }

        void WireFromSameGameObject()
        {
            if (blueprint == null) blueprint = GetComponent<ObiFluidBlueprintConfig>();
            if (collisionMaterial == null) collisionMaterial = GetComponent<ObiFluidCollisionMaterialConfig>();
            if (rendering == null) rendering = GetComponent<ObiFluidRenderingConfig>();
        }

        [ContextMenu("Apply To Targets")]
        public void Apply()
        {
            // Run here as well as in Reset, so references cleared after creation are found again.
            WireFromSameGameObject();

            // Only the fluid properties are sent; resolution and rest density stay as they are on
            // the blueprint, because ApplySizing is not called.
            if (blueprint != null)
                blueprint.ApplyFluidProperties();
            if (collisionMaterial != null)
                collisionMaterial.Apply();
            if (rendering != null)
                rendering.Apply();
        }
    }
}
