// Stand-in for Unity's Material, Shader and MaterialPropertyBlock (no GPU here: they hold the values the code sets).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Property values keyed by Shader.PropertyToID, shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class StandInProperties
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal void Set(int id, object value) => values[id] = value;
        internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal bool Has(int id) => values.ContainsKey(id);
        internal void CopyFrom(StandInProperties other)
        {
            values.Clear();
            if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        static Shader()
        {
            StandIn.Resetting += () => { s_Found.Clear(); };
        }

        Shader(string name) { this.name = name; }

        /// <summary>The shader of that name (the same object for the same name until the engine resets).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name gives a shader here, even a name no shader has, unlike Unity,
            // whose Shader.Find returns null for an unknown name.
            if (!s_Found.TryGetValue(name, out var shader) || shader == null)
                s_Found[name] = shader = new Shader(name);
            return shader;
        }

        /// <summary>A stable id per name for the whole process.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        StandInProperties _props = new StandInProperties();
        HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        public Shader shader { get; set; }

        /// <summary>Geometry (2000) until set.</summary>
        public int renderQueue { get; set; } = 2000;

        /// <summary>_MainTex (the project's callers look at _BaseMap themselves first).</summary>
        public Texture mainTexture
        {
            get => GetTexture(MainTexId);
            set => SetTexture(MainTexId, value);
        }

        /// <summary>No shader source here: a material has the properties that were set on it.</summary>
        public bool HasProperty(string name) => _props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => _props.Has(nameID);

        public void SetFloat(string name, float value) => _props.Set(Shader.PropertyToID(name), value);
        public float GetFloat(string name) => _props.Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _props.Get<float>(nameID);
        public void SetColor(string name, Color value) => _props.Set(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => _props.Get<Color>(nameID);
        public void SetTexture(int nameID, Texture value) => _props.Set(nameID, value);
        public Texture GetTexture(string name) => _props.Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => _props.Get<Texture>(nameID);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        void CopyFrom(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            _props = new StandInProperties();
            _props.CopyFrom(source._props);
            _keywords = new HashSet<string>(source._keywords);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly StandInProperties props = new StandInProperties();

        public bool isEmpty => props.values.Count == 0;
        public void Clear() => props.values.Clear();

        public void SetColor(int nameID, Color value) => props.Set(nameID, value);
        public Color GetColor(string name) => props.Get<Color>(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => props.Set(nameID, value);
        public Vector4 GetVector(string name) => props.Get<Vector4>(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => props.Set(nameID, value);
        public Texture GetTexture(string name) => props.Get<Texture>(Shader.PropertyToID(name));
    }
}
