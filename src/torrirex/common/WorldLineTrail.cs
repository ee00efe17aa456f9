/*
 * Feeds the base trail's samples into a LineRenderer, using the transform's world position as each
 * sample. EnsureRenderer finds or adds the LineRenderer and configures it on each enable.
 * ApplyRenderer copies color, width and all points into it every LateUpdate. When no material is
 * assigned and the renderer has none, a white material is built from the first built-in shader
 * found.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace torrirex.common
{
    /// <summary>
    /// 3D world trail rendered with <see cref="LineRenderer"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("dv.common/Trails/World Line Trail")]
    public sealed class WorldLineTrail : LineTrailBase
    {
        [SerializeField]
        [Min(0.0001f)]
        private float width = 0.05f;

        [SerializeField]
        [Min(0f)]
        private float minVertexDistance = 0.05f;

        [SerializeField]
        private Material material;

        private LineRenderer _lineRenderer;

        protected override float MinVertexDistance => minVertexDistance;

        protected override void EnsureRenderer()
        {
            if (_lineRenderer == null)
            {
                _lineRenderer = GetComponent<LineRenderer>();
                if (_lineRenderer == null)
                {
                    _lineRenderer = gameObject.AddComponent<LineRenderer>();
                }
            }

            // World space matches the world-position samples, and View alignment turns the line
            // toward the camera.
            _lineRenderer.useWorldSpace = true;
            _lineRenderer.alignment = LineAlignment.View;
            _lineRenderer.textureMode = LineTextureMode.Stretch;
            _lineRenderer.numCapVertices = 2;
            _lineRenderer.numCornerVertices = 2;
            _lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
            _lineRenderer.receiveShadows = false;

            // An assigned material always wins; the fallback is built only when the renderer has
            // no material at all.
            if (material != null)
            {
                _lineRenderer.sharedMaterial = material;
            }
            else if (_lineRenderer.sharedMaterial == null)
            {
                _lineRenderer.sharedMaterial = CreateDefaultLineMaterial();
            }
        }

        protected override Vector3 SamplePosition() => transform.position;

        protected override void ApplyRenderer(bool forceEmpty)
        {
            if (_lineRenderer == null)
            {
                return;
            }

            // Color and width are written on every call, so changes made through the Color
            // property show on the next update.
            _lineRenderer.startColor = Color;
            _lineRenderer.endColor = Color;
            _lineRenderer.startWidth = width;
            _lineRenderer.endWidth = width;

            // forceEmpty comes from Clear and empties the drawn line without reading Points.
            if (forceEmpty || Points.Count == 0)
            {
                _lineRenderer.positionCount = 0;
                return;
            }

            _lineRenderer.positionCount = Points.Count;
            for (int i = 0; i < Points.Count; i++)
            {
                _lineRenderer.SetPosition(i, Points[i]);
            }
        }

        /// <summary>
        /// Builds a fallback white material from the first built-in unlit shader that is available.
        /// </summary>
        private static Material CreateDefaultLineMaterial()
        {
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                shader = Shader.Find("Universal Render Pipeline/Unlit");
            }

            if (shader == null)
            {
                shader = Shader.Find("Unlit/Color");
            }

            if (shader == null)
            {
                // Returns null when none of the shaders is found, which leaves the renderer
                // without a material.
                return null;
            }

            var mat = new Material(shader)
            {
                name = "WorldLineTrail (Default)",
            };

            // Whichever of the two color properties the shader has is set to white.
            if (mat.HasProperty("_BaseColor"))
            {
                mat.SetColor("_BaseColor", Color.white);
            }

            if (mat.HasProperty("_Color"))
            {
                mat.SetColor("_Color", Color.white);
            }

            return mat;
        }
    }
}
