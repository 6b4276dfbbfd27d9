// Stand-in for Unity's PlayerPrefs (memory + JSON file under persistentDataPath), Random, ColorUtility, LayerMask, Resources (no assets: Load finds nothing), Profiler, Gradient, AnimationCurve, TouchScreenKeyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
        static Store s_Store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store S
        {
            get
            {
                if (s_Store != null) return s_Store;
                try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; } catch (Exception) { }
                return s_Store ??= new Store();
            }
        }
        static void Clear(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
        public static void SetInt(string key, int value) { Clear(key); S.ints[key] = value; }
        public static void SetFloat(string key, float value) { Clear(key); S.floats[key] = value; }
        public static void SetString(string key, string value) { Clear(key); S.strings[key] = value ?? ""; }
        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => S.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(S));
    }

    public static class Random
    {
        static System.Random s_Rng = new();
        public static float value => (float)s_Rng.NextDouble();
        /// <summary>
        /// The upper bound is never returned here, since NextDouble stays below 1, whereas Unity's
        /// float Range can return maxInclusive.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_Rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Rng.Next(minInclusive, maxExclusive);
        public static Vector3 onUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f || v.sqrMagnitude < 1e-6f); return v.normalized; } }
        public static Vector2 insideUnitCircle { get { float a = value * MathF.PI * 2f, r = MathF.Sqrt(value); return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r); } }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, Color> s_Named = new(StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = Color.red, ["cyan"] = Color.cyan, ["blue"] = Color.blue, ["darkblue"] = new Color(0, 0, 160 / 255f), ["lightblue"] = new Color(173 / 255f, 216 / 255f, 230 / 255f),
            ["purple"] = new Color(128 / 255f, 0, 128 / 255f), ["yellow"] = new Color(1, 1, 0), ["lime"] = Color.green, ["fuchsia"] = Color.magenta, ["magenta"] = Color.magenta, ["white"] = Color.white,
            ["silver"] = new Color(192 / 255f, 192 / 255f, 192 / 255f), ["grey"] = new Color(128 / 255f, 128 / 255f, 128 / 255f), ["gray"] = new Color(128 / 255f, 128 / 255f, 128 / 255f), ["black"] = Color.black,
            ["orange"] = new Color(1, 165 / 255f, 0), ["brown"] = new Color(165 / 255f, 42 / 255f, 42 / 255f), ["maroon"] = new Color(128 / 255f, 0, 0), ["green"] = new Color(0, 128 / 255f, 0),
            ["olive"] = new Color(128 / 255f, 128 / 255f, 0), ["navy"] = new Color(0, 0, 128 / 255f), ["teal"] = new Color(0, 128 / 255f, 128 / 255f), ["aqua"] = Color.cyan
        };
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') { if (s_Named.TryGetValue(htmlString, out var n)) { color = n; return true; } return false; }
            var h = htmlString[1..];
            if (!h.All(Uri.IsHexDigit)) return false;
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length != 6 && h.Length != 8) return false;
            byte B(int i) => byte.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
            color = new Color32(B(0), B(2), B(4), h.Length == 8 ? B(6) : (byte)255);
            return true;
        }
        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new() { m_Mask = intVal };
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only the built-in names in s_Names are known, and an empty name gives -1; Unity also
        /// finds the layers a project names in its settings, which give -1 here.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName) is int i && i >= 0 && layerName != "" ? i : -1;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? Array.Empty<Keyframe>(); }
        public int MoveKey(int index, Keyframe key) { m_Keys[index] = key; Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); return Array.IndexOf(m_Keys, key); }
    }

    /// <summary>
    /// Both key constructors drop their arguments, unlike Unity, whose keys keep their color or
    /// alpha and their time.
    /// </summary>
    [Serializable] public struct GradientColorKey { public GradientColorKey(Color col, float time) { } }
    [Serializable] public struct GradientAlphaKey { public GradientAlphaKey(float alpha, float time) { } }
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Stores nothing, so the keys are lost, unlike Unity's Gradient, which keeps them for
        /// later evaluation.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    public static class TouchScreenKeyboard
    {
        public static bool visible => false;
        public static Rect area => default;
    }
}
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Gives width*height*4 for an object with int width and height properties, such as 262144
        /// for 256 by 256, and 0 for anything else, while Unity reports the memory the object
        /// actually takes.
        /// </summary>
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            if (!o) return 0;
            var t = o.GetType();
            return t.GetProperty("width")?.GetValue(o) is int w && t.GetProperty("height")?.GetValue(o) is int h ? (long)w * h * 4 : 0;
        }
    }
}
namespace UnityEngine.Jobs { internal static class Namespace { } }
