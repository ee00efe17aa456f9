using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace torrirex.common
{
    /// <summary>
    /// URP renderer feature that creates the <see cref="RefractiveVolumePass"/> and enqueues it for
    /// every camera, so each active <see cref="RefractiveVolume"/> is drawn into the thickness
    /// buffer and _RefractiveThickness is published.
    /// </summary>
    public class RefractiveVolumeFeature : ScriptableRendererFeature
    {
        [Tooltip("Draws a volume's thickness into the raw buffer.")]
        public Material thicknessMaterial;

        [Tooltip("Adds the raw buffer into the accumulated thickness texture.")]
        public Material accumulateMaterial;

        public RefractiveVolumeSettings settings = new RefractiveVolumeSettings();

        [Tooltip("Before transparents, so refractive materials can read the thickness.")]
        public RenderPassEvent renderPassEvent = RenderPassEvent.BeforeRenderingTransparents;

        RefractiveVolumePass _pass;

        public override void Create()
        {
            // Create runs again whenever the feature changes, so the old pass's textures are freed first.
            _pass?.Dispose();
            _pass = new RefractiveVolumePass(thicknessMaterial, accumulateMaterial, settings);
        }

        public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData)
        {
            // Without both materials the pass has nothing to draw or accumulate with.
            if (_pass == null || thicknessMaterial == null || accumulateMaterial == null)
            {
                return;
            }

            _pass.renderPassEvent = renderPassEvent;
            _pass.Setup(settings);
            renderer.EnqueuePass(_pass);
        }

        protected override void Dispose(bool disposing)
        {
            _pass?.Dispose();
            _pass = null;
        }
    }
}
