/*
 * Binds a screen-colour texture onto an Obi fluid rendering pass's materials on enable and in each
 * LateUpdate, in edit mode as well. Apply resolves the pass and the texture, trying the explicit
 * fields first and then fallbacks. It sets the texture on the pass's live fluid material and,
 * optionally, on its custom template. On each material it touches, it keeps an indirect-draw
 * keyword and float in step with the solver backend.
 */
using torrirex.common;
using Obi;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sketches
{
    /// <summary>
    /// Wire <see cref="mesher"/> / <see cref="renderingPass"/>, assign a <see cref="colorSource"/>
    /// (desktop / display subscene). Pushes the subscene renderTexture onto the fluid material as
    /// <c>_ScreenColorTex</c>; the surface shader refracts sampling that buffer in screenspace.
    /// Enables <c>OBI_FLUID_INDIRECT</c> when the actor's solver uses the Compute backend.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class ObiFluidScreenSpaceColorBinder : MonoBehaviour
    {
        static readonly int ScreenColorTexId = Shader.PropertyToID("_ScreenColorTex");

        [SerializeField] ObiFluidSurfaceMesher mesher;
        [SerializeField] ObiFluidRenderingPass renderingPass;

        [Header("Color source")]
        [SerializeField]
        [Tooltip("Subscene whose renderTexture is sampled in screenspace. For fluid overlay setups, assign the content/desktop subscene, not FluidSubscene itself.")]
        Subscene colorSource;

        [SerializeField]
        [Tooltip("Optional explicit texture. Wins over Color Source when set.")]
        Texture colorTexture;

        [SerializeField]
        [Tooltip("Also push the texture onto the pass's customFluidMaterial template (editor preview / before runtime instantiate).")]
        bool bindTemplateMaterial = true;

        public Subscene ColorSource { get => colorSource; set => colorSource = value; }
        public Texture ColorTexture { get => colorTexture; set => colorTexture = value; }

        void Reset()
        {
            // Prefers a mesher on this object, then one on any child, inactive ones included; the
            // pass is taken from the mesher found.
            mesher = GetComponent<ObiFluidSurfaceMesher>();
            if (mesher == null)
                mesher = GetComponentInChildren<ObiFluidSurfaceMesher>(true);
            if (mesher != null)
                renderingPass = mesher.pass;
        }

        void OnEnable() => Apply();
        void LateUpdate() => Apply();

        Texture ResolveTexture()
        {
            // The explicit texture comes first, then the subscene's OutputTexture; null from both
            // means nothing is bound this frame.
            if (colorTexture != null)
                return colorTexture;
            if (colorSource != null)
                return colorSource.OutputTexture;
            return null;
        }

        ObiFluidRenderingPass ResolvePass()
        {
            if (renderingPass != null)
                return renderingPass;
            if (mesher != null)
                return mesher.pass;
            return null;
        }

        void Apply()
        {
            var pass = ResolvePass();
            var tex = ResolveTexture();
            // A missing pass or texture skips the keyword sync as well, so the materials keep
            // whatever state they had.
            if (pass == null || tex == null)
                return;

            // pass.fluidMaterial may be null; SyncIndirectKeyword and the check below both allow
            // for that.
            SyncIndirectKeyword(pass, pass.fluidMaterial);
            if (pass.fluidMaterial != null)
                pass.fluidMaterial.SetTexture(ScreenColorTexId, tex);

            // The template gets the same keyword and texture, so it matches the live material.
            if (bindTemplateMaterial && pass.customFluidMaterial != null)
            {
                SyncIndirectKeyword(pass, pass.customFluidMaterial);
                pass.customFluidMaterial.SetTexture(ScreenColorTexId, tex);
            }
        }

        void SyncIndirectKeyword(ObiFluidRenderingPass pass, Material material)
        {
            if (material == null)
                return;

            bool indirect = false;
            // The assigned mesher decides the backend; otherwise the pass's first renderer does,
            // if there is one.
            var renderer = mesher;
            if (renderer == null && pass.renderers != null && pass.renderers.Count > 0)
                renderer = pass.renderers[0];
            if (renderer != null && renderer.actor != null && renderer.actor.solver != null)
                indirect = renderer.actor.solver.backendType == ObiSolver.BackendType.Compute;

            if (indirect)
                material.EnableKeyword("OBI_FLUID_INDIRECT");
            else
                material.DisableKeyword("OBI_FLUID_INDIRECT");

            // The float is written only when the shader declares it, and it mirrors the keyword as
            // 1 or 0.
            if (material.HasProperty("_IndirectDraw"))
                material.SetFloat("_IndirectDraw", indirect ? 1f : 0f);
        }
    }
}
