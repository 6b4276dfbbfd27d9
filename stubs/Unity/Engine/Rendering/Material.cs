// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: properties and keywords are kept as set; a few built-in shaders declare their usual defaults.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new();
        static readonly Dictionary<string, int> ids = new();
        internal static readonly List<string> names = new();
        const string Surface = "_Cutoff:0.5,_Surface:0,_Blend:0,_Cull:2,_AlphaClip:0,_SrcBlend:1,_DstBlend:0,_ZWrite:1,_BaseMap:t,_BaseColor:c,_MainTex:t,_Color:c";
        static readonly Dictionary<string, string> defaults = new()
        {
            ["Universal Render Pipeline/Lit"] = Surface + ",_Smoothness:0.5,_Glossiness:0.5,_Metallic:0,_BumpMap:t,_BumpScale:1,_OcclusionStrength:1,_OcclusionMap:t,_EmissionColor:k,_EmissionMap:t,_MetallicGlossMap:t",
            ["Universal Render Pipeline/Unlit"] = Surface,
            ["Unlit/Color"] = "_Color:c",
            ["Unlit/Texture"] = "_MainTex:t",
            ["Sprites/Default"] = "_MainTex:t,_Color:c",
        };
        internal string declared = "";
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name yields a shader in this stub, cached per name, unlike Unity, which
            // returns null when no shader has that name.
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name, declared = defaults.GetValueOrDefault(name, "") };
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = names.Count; names.Add(name); ids[name] = id; }
                return id;
            }
        }
        internal static string NameOf(int id) { lock (ids) return id >= 0 && id < names.Count ? names[id] : ""; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new();
        readonly HashSet<string> textures = new();
        readonly Dictionary<string, Vector2> scales = new();
        readonly HashSet<string> keywords = new();
        readonly Dictionary<string, string> tags = new();
        Shader m_Shader;
        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; m_Shader = source.m_Shader; CopyPropertiesFromMaterial(source); }

        public Shader shader
        {
            get => m_Shader;
            set
            {
                m_Shader = value;
                if (value == null) return;
                foreach (var d in value.declared.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = d.Split(':');
                    if (props.ContainsKey(p[0])) continue;
                    if (p[1] == "t") { props[p[0]] = null; textures.Add(p[0]); }
                    else props[p[0]] = p[1] == "c" ? Color.white : p[1] == "k" ? (object)Color.black : float.Parse(p[1], CultureInfo.InvariantCulture);
                }
            }
        }
        string MainColor => props.ContainsKey("_BaseColor") ? "_BaseColor" : "_Color";
        string MainTex => props.ContainsKey("_BaseMap") ? "_BaseMap" : "_MainTex";
        public Color color { get => GetColor(MainColor); set => SetColor(MainColor, value); }
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }
        public int renderQueue { get; set; } = 2000;
        public bool doubleSidedGI { get; set; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }

        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) { props[name] = value; textures.Add(name); }
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : Vector2.one;
        public string[] GetTexturePropertyNames() => textures.ToArray();
        public int[] GetTexturePropertyNameIDs() => textures.Select(Shader.PropertyToID).ToArray();
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string val) => tags[tag] = val;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.props) props[kv.Key] = kv.Value;
            textures.UnionWith(mat.textures);
            foreach (var kv in mat.scales) scales[kv.Key] = kv.Value;
            keywords.Clear(); keywords.UnionWith(mat.keywords);
            foreach (var kv in mat.tags) tags[kv.Key] = kv.Value;
            renderQueue = mat.renderQueue; doubleSidedGI = mat.doubleSidedGI;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new();
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(int nameID, float value) => values[Shader.NameOf(nameID)] = value;
    }
}
