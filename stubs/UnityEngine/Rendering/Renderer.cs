// Stand-in for Unity's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer): nothing is drawn, they hold what the code sets.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View }
    public enum LineTextureMode { Stretch }

    public class Renderer : Component
    {
        // The copy made by `material`: while sharedMaterial is it, `material` hands it out again.
        Material _instance;
        // Replaced (never changed in place) by SetPropertyBlock, so a cloned renderer may share it.
        StandInProperties _block;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own copy of its material, made on first access (null when it has none).</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, _instance))
                    sharedMaterial = _instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>Copies this renderer's per-renderer overrides into dest (emptied first).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.props.CopyFrom(_block);

        /// <summary>Replaces the overrides with a copy of properties; null removes them all.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { _block = null; return; }
            var copy = new StandInProperties();
            copy.CopyFrom(properties.props);
            _block = copy;
        }

        public bool HasPropertyBlock() => _block != null;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        // A new LineRenderer has two points, as in Unity.
        Vector3[] _positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        /// <summary>Resizing keeps the existing points; new ones are zero.</summary>
        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index) => _positions[index];

        /// <summary>Sets the first min(positions.Length, positionCount) points.</summary>
        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(positions, _positions, n);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum RenderQueue { Geometry = 2000 }
}
