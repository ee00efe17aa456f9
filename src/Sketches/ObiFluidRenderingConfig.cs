/*
 * Holds a full copy of an Obi fluid rendering pass's mesh-generation and shading settings. Apply
 * writes every field onto the assigned pass and then asks it to update its renderers.
 * CopyFromTarget reads the same fields back, and CopyFromPass reuses it to read from another pass
 * without changing which pass this component targets. Both directions return without change when
 * there is no pass to work with.
 */
using Obi;
using UnityEngine;

namespace Sketches
{
    [DisallowMultipleComponent]
    public sealed class ObiFluidRenderingConfig : MonoBehaviour
    {
        [SerializeField]
        ObiFluidRenderingPass target;

        [Header("Mesh generation")]
        [SerializeField] float voxelSize = 0.1f;
        /// <summary>
        /// Range attributes bound these values only in the inspector; Apply and CopyFromTarget move
        /// values across without clamping.
        /// </summary>
        [SerializeField, Range(0.001f, 1)] float isosurface = 0.05f;
        [SerializeField, Range(0, 8)] uint descentIterations = 4;
        [SerializeField, Range(0, 0.5f)] float descentIsosurface = 0.1f;
        [SerializeField, Range(0, 1)] float descentSpeed = 0.8f;
        [SerializeField, Range(0, 16)] uint smoothingIterations = 2;
        [SerializeField, Range(0, 1)] float smoothingIntensity = 1;
        [SerializeField, Range(0, 1)] float bevel = 1;

        [Header("Rendering")]
        [SerializeField] ObiFluidRenderingPass.MaterialType materialType;
        /// <summary>
        /// Materials, textures and the cubemap are object references, so Apply makes the pass point
        /// at the same assets rather than at copies, and editing one afterwards affects both.
        /// </summary>
        [SerializeField] Material customFluidMaterial;
        [SerializeField] Material customUnderwaterMaterial;
        [SerializeField] Cubemap reflectionCubemap;
        [SerializeField, Range(0, 1)] float smoothness = 0.9f;
        [SerializeField, Range(0, 1)] float metallic;
        [SerializeField] Color turbidity = Color.clear;
        [SerializeField] float thickness = 1;
        [SerializeField] float indexOfRefraction = 1.33f;
        [SerializeField] Texture2D diffuseMap;
        [SerializeField] Color diffuseColor = Color.white;
        [SerializeField] Texture2D normalMap;
        [SerializeField, Range(0, 1)] float normalMapIntensity = 1;
        [SerializeField] Vector2 normalMapVelocityRange = new Vector2(10, 0);
        [SerializeField] float tiling = 1;
        [SerializeField] Texture2D noiseMap;
        [SerializeField, Range(0, 1)] float noiseMapIntensity = 0.1f;
        [SerializeField] float noiseMapTiling = 0.1f;
        [SerializeField] float advectTimescale = 1;
        [SerializeField, Range(-0.5f, 0)] float advectOffset = -0.5f;
        [SerializeField] Vector4 advectJump;
        [SerializeField, Range(0, 128)] float triplanarBlend = 16;
        [SerializeField] bool underwaterRendering;
        [SerializeField] RenderBatchParams renderParameters = new RenderBatchParams(true);
        [SerializeField] int layer;

        public ObiFluidRenderingPass Target => target;

        [ContextMenu("Apply To Target")]
        public void Apply()
        {
            if (target == null) return;

            // Field names match the pass one to one; a new setting needs a serialized field above,
            // a line here and a line in CopyFromTarget.
            target.voxelSize = voxelSize;
            target.isosurface = isosurface;
            target.descentIterations = descentIterations;
            target.descentIsosurface = descentIsosurface;
            target.descentSpeed = descentSpeed;
            target.smoothingIterations = smoothingIterations;
            target.smoothingIntensity = smoothingIntensity;
            target.bevel = bevel;

            target.materialType = materialType;
            target.customFluidMaterial = customFluidMaterial;
            target.customUnderwaterMaterial = customUnderwaterMaterial;
            target.reflectionCubemap = reflectionCubemap;
            target.smoothness = smoothness;
            target.metallic = metallic;
            target.turbidity = turbidity;
            target.thickness = thickness;
            target.indexOfRefraction = indexOfRefraction;
            target.diffuseMap = diffuseMap;
            target.diffuseColor = diffuseColor;
            target.normalMap = normalMap;
            target.normalMapIntensity = normalMapIntensity;
            target.normalMapVelocityRange = normalMapVelocityRange;
            target.tiling = tiling;
            target.noiseMap = noiseMap;
            target.noiseMapIntensity = noiseMapIntensity;
            target.noiseMapTiling = noiseMapTiling;
            target.advectTimescale = advectTimescale;
            target.advectJump = advectJump;
            target.advectOffset = advectOffset;
            target.triplanarBlend = triplanarBlend;
            target.underwaterRendering = underwaterRendering;
            target.renderParameters = renderParameters;
            target.layer = layer;

            // Runs after all the assignments, so the pass refreshes once with the complete
            // settings.
            target.UpdateRenderers();
        }

        [ContextMenu("Copy From Target")]
        public void CopyFromTarget()
        {
            // Overwrites every field here, asset references included, with what the target
            // currently holds.
            if (target == null) return;

            voxelSize = target.voxelSize;
            isosurface = target.isosurface;
            descentIterations = target.descentIterations;
            descentIsosurface = target.descentIsosurface;
            descentSpeed = target.descentSpeed;
            smoothingIterations = target.smoothingIterations;
            smoothingIntensity = target.smoothingIntensity;
            bevel = target.bevel;

            materialType = target.materialType;
            customFluidMaterial = target.customFluidMaterial;
            customUnderwaterMaterial = target.customUnderwaterMaterial;
            reflectionCubemap = target.reflectionCubemap;
            smoothness = target.smoothness;
            metallic = target.metallic;
            turbidity = target.turbidity;
            thickness = target.thickness;
            indexOfRefraction = target.indexOfRefraction;
            diffuseMap = target.diffuseMap;
            diffuseColor = target.diffuseColor;
            normalMap = target.normalMap;
            normalMapIntensity = target.normalMapIntensity;
            normalMapVelocityRange = target.normalMapVelocityRange;
            tiling = target.tiling;
            noiseMap = target.noiseMap;
            noiseMapIntensity = target.noiseMapIntensity;
            noiseMapTiling = target.noiseMapTiling;
            advectTimescale = target.advectTimescale;
            advectJump = target.advectJump;
            advectOffset = target.advectOffset;
            triplanarBlend = target.triplanarBlend;
            underwaterRendering = target.underwaterRendering;
            renderParameters = target.renderParameters;
            layer = target.layer;
        }

        /// <summary>
        /// Copies settings from another pass by pointing target at it for the duration of
        /// CopyFromTarget, then putting the original back; a null source changes nothing.
        /// </summary>
        public void CopyFromPass(ObiFluidRenderingPass source)
        {
            if (source == null) return;

            // Saved so that this component's own target is unchanged once the copy finishes, even
            // when it was null.
            var previous = target;
            target = source;
            // The null guard inside CopyFromTarget now tests source, which the check above has
            // already ruled non-null.
            CopyFromTarget();
            target = previous;
        }
    }
}
