// Stand-in for UnityEngine.Material and UnityEngine.Shader. A material keeps its shader and property
// values; shaders do not run (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        internal Shader(string name) { this.name = name; }

        /// <summary>The shader of that name (every name is known here, as no shader code exists to be missing).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader(name);
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
        internal static string IDToName(int id)
        {
            lock (s_Ids) foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key;
            return "#" + id;
        }

        /// <summary>
        /// Always true here, while Unity reports false for a shader the current hardware cannot
        /// run.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue { get; internal set; } = 2000;
        public int maximumLOD { get; set; }
        public static int globalMaximumLOD { get; set; }
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals[name] = value; }
        /// <summary>
        /// Does nothing here, unlike Unity, which turns the global shader keyword on for all
        /// materials.
        /// </summary>
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }
        [Obsolete] public Material(string contents) { shader = Shader.Find("Standard"); }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); } set { m_RenderQueue = value; } }
        public string[] shaderKeywords { get { return new List<string>(m_Keywords).ToArray(); } set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); } }
        public bool enableInstancing { get; set; }
        /// <summary>
        /// Fixed at 1 in this stub, while Unity returns the number of passes the material's shader
        /// has.
        /// </summary>
        public int passCount { get { return 1; } }

        T Get<T>(string name, T fallback) { object v; return m_Props.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

        /// <summary>
        /// True only after a value has been set on this material, unlike Unity, where a property
        /// the shader declares exists before any Set call.
        /// </summary>
        public bool HasProperty(string name) { return m_Props.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }

        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetVector(string name, Vector4 value) { m_Props[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToName(nameID)); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props[name] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { SetMatrix(Shader.IDToName(nameID), value); }
        public Matrix4x4 GetMatrix(string name) { return Get(name, Matrix4x4.identity); }
        public void SetFloatArray(string name, float[] values) { m_Props[name] = values; }
        public void SetFloatArray(string name, List<float> values) { m_Props[name] = values.ToArray(); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props[name] = values; }
        public void SetVectorArray(string name, List<Vector4> values) { m_Props[name] = values.ToArray(); }
        public void SetBuffer(string name, object value) { m_Props[name] = value; }
        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) { object v; return m_Props.TryGetValue(name, out v) ? v as Texture : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }
        public void SetTextureOffset(string name, Vector2 value) { m_Props[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_Props[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        /// <summary>
        /// Always true and nothing is bound, while Unity activates the pass for drawing and can
        /// return false when the pass should not be rendered.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_Props.Clear();
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            m_Keywords.Clear();
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
            m_RenderQueue = mat.m_RenderQueue;
        }
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in start.m_Props)
            {
                object e;
                if (!end.m_Props.TryGetValue(kv.Key, out e)) continue;
                if (kv.Value is float && e is float) m_Props[kv.Key] = Mathf.Lerp((float)kv.Value, (float)e, t);
                else if (kv.Value is Color && e is Color) m_Props[kv.Key] = Color.Lerp((Color)kv.Value, (Color)e, t);
            }
        }
    }
}
