// Stand-in for Unity's UnityEngine.SceneManagement: scenes come from a table the host fills (RegisterScene); loading fills null serialized references as a scene file would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Unity loads scenes from build files, but a scene here is a registered build callback. The
    /// callback runs under a fresh handle, with the new scene active while it runs. Queued loads
    /// all run at the start of a frame. LoadSceneAsync returns an operation already at 0.9 progress
    /// rather than one climbing from 0.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.Data D => SceneManager.s_Scenes.TryGetValue(m_Handle, out var d) ? d : null;
        public string name => D?.Name;
        public bool isLoaded => D?.Loaded ?? false;
        public bool IsValid() => D != null;
        public GameObject[] GetRootGameObjects() => Roots().ToArray();
        internal int RootIndex(GameObject go) => Array.IndexOf(GetRootGameObjects(), go);
        internal IEnumerable<GameObject> Roots() { int h = m_Handle; return GameObject.s_All.Where(g => !g.m_Destroyed && g.transform.m_Parent is null && g.m_Scene.m_Handle == h); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class Data { public string Name; public bool Loaded; }
        internal static readonly Dictionary<int, Data> s_Scenes = new() { [-1] = new Data { Name = "DontDestroyOnLoad", Loaded = true }, [1] = new Data { Name = "Untitled", Loaded = true } };
        static readonly List<(string name, Action build)> s_Table = new();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> s_Pending = new();
        static int s_NextHandle = 2;
        static Scene s_Active = new(1);
        internal static Scene DontDestroyScene => new(-1);
        internal static bool s_Building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static void RegisterScene(string name, Action build) { s_Table.RemoveAll(e => e.name == name); s_Table.Add((name, build)); }
        public static Scene GetActiveScene() => s_Active;
        public static Scene GetSceneByName(string name) { foreach (var kv in s_Scenes) if (kv.Key > 0 && kv.Value.Loaded && kv.Value.Name == name) return new Scene(kv.Key); return default; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Index(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Index(sceneName), mode);
        static int Index(string name)
        {
            int i = s_Table.FindIndex(e => e.name == name || e.name == System.IO.Path.GetFileNameWithoutExtension(name));
            if (i < 0) Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }
        static AsyncOperation Queue(int index, LoadSceneMode mode)
        {
            if (index < 0 || index >= s_Table.Count) return null;
            var op = new AsyncOperation { progress = 0.9f };
            s_Pending.Add((index, mode, op));
            return op;
        }

        // Called by EngineLoop at the start of a frame.
        internal static void RunPending()
        {
            while (s_Pending.Count > 0)
            {
                var (index, mode, op) = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(index, mode);
                op.Complete();
            }
        }
        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = s_Table[index];
            if (mode == LoadSceneMode.Single)
                foreach (var kv in s_Scenes.Where(kv => kv.Key > 0 && kv.Value.Loaded).ToArray())
                {
                    var sc = new Scene(kv.Key);
                    foreach (var r in sc.GetRootGameObjects()) r.DestroyNow();
                    kv.Value.Loaded = false;
                }
            int h = s_NextHandle++;
            s_Scenes[h] = new Data { Name = name, Loaded = false };
            var scene = new Scene(h); var prev = s_Active;
            s_Active = scene; s_Building = true;
            try
            {
                build?.Invoke();
                var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
                for (int depth = 0; depth < 4; depth++)
                    foreach (var go in GameObject.s_All.Where(g => !g.m_Destroyed && g.scene == scene).ToArray())
                        foreach (var c in go.m_Components.ToArray())
                            if (!Serial.IsEngineType(c.GetType()) && seen.Add(c)) Fill(c, go, 0);
            }
            finally { s_Building = false; }
            s_Scenes[h].Loaded = true;
            if (mode == LoadSceneMode.Additive) s_Active = prev;
            foreach (var m in scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>()).OrderBy(m => m.Msg.Order).ToArray())
                if (m && m.gameObject.activeInHierarchy) m.Activate();
            sceneLoaded?.Invoke(scene, mode);
            if (s_Active != prev) activeSceneChanged?.Invoke(prev, s_Active);
        }
        // Gives every null serialized field the value a scene file would: empty containers/strings, and a fresh object for UnityEngine.Object references.
        static void Fill(object target, GameObject owner, int depth)
        {
            foreach (var f in Serial.Fields(target.GetType()))
            {
                var v = f.GetValue(target); var t = f.FieldType;
                if (v is Object o ? o : v != null) { if (!t.IsValueType && v is not Object && v is not string && v is not IList && depth < 6) Fill(v, owner, depth + 1); continue; }
                object n = null;
                if (t == typeof(string)) n = "";
                else if (t.IsArray) n = Array.CreateInstance(t.GetElementType(), 0);
                else if (typeof(IList).IsAssignableFrom(t)) n = Activator.CreateInstance(t);
                else if (t == typeof(GameObject)) n = Child(owner, f.Name, null).gameObject;
                else if (typeof(Component).IsAssignableFrom(t)) { if (!t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)) n = Child(owner, f.Name, t); }
                else if (typeof(ScriptableObject).IsAssignableFrom(t)) { if (!t.IsAbstract) n = ScriptableObject.CreateInstance(t); }
                else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract) { n = Blank(t); if (n != null) ((Object)n).name = f.Name; }
                else if (!t.IsValueType && !t.IsAbstract && !t.IsInterface) { n = Serial.New(t); if (depth < 6) Fill(n, owner, depth + 1); }
                if (n != null) f.SetValue(target, n);
            }
        }
        // A blank asset: parameterless constructor, else one taking only ints (a 1x1 texture).
        static object Blank(Type t)
        {
            var ctors = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var c = ctors.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ctors.FirstOrDefault(x => x.GetParameters().All(p => p.ParameterType == typeof(int)));
            return c?.Invoke(c.GetParameters().Select(_ => (object)1).ToArray());
        }
        static Component Child(GameObject owner, string name, Type t)
        {
            var go = new GameObject(name, t == typeof(RectTransform) || owner.transform is RectTransform, true);
            go.transform.SetParent(owner.transform, false);
            if (t == null || t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            var c = go.AddComponent(t);
            // Missing art is a blank placeholder.
            if (c is SpriteRenderer sr) sr.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            return c;
        }
    }
}
