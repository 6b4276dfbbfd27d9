// Stand-in for Unity's UnityEngine.Object (lifetime, destroyed-is-null, Instantiate as a deep copy, Find*): plain managed replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
#pragma warning disable SYSLIB0050
namespace UnityEngine
{
    [Flags] public enum HideFlags { DontSave = 52 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int s_NextId;
        readonly int m_Id = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        string m_Name = "";
        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_Id;
        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        static bool Dead(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        static readonly List<(Object obj, float at)> s_Pending = new();
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (Dead(obj)) return;
            s_Pending.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, unlike Unity, which refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!Dead(obj)) obj.DestroyNow(); }
        internal static void FlushDestroyed()
        {
            for (int i = 0; i < s_Pending.Count; i++)
            {
                var (o, at) = s_Pending[i];
                if (at > Time.time) continue;
                s_Pending.RemoveAt(i--);
                if (!Dead(o)) o.DestroyNow();
            }
        }
        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.m_Scene = SceneManager.DontDestroyScene;
        }

        public static T FindFirstObjectByType<T>() where T : Object => (T)Find(typeof(T), false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)Find(typeof(T), inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => Find(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object => Find(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || go.IsAsset || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (var so in ScriptableObject.s_Live.ToArray()) if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
    }

    // Which fields Unity serializes: used by Instantiate, JsonUtility and the scene loader's reference filling.
    internal static class Serial
    {
        static readonly Dictionary<(Type, bool), FieldInfo[]> s_Cache = new();
        static readonly Assembly Engine = typeof(Object).Assembly;
        internal static bool IsEngineType(Type t) => t.Assembly == Engine;
        public static object New(Type t) { try { return Activator.CreateInstance(t, true); } catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); } }
        // copy: Instantiate's view, where fields an engine type declares are all kept.
        public static FieldInfo[] Fields(Type t, bool copy = false)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((t, copy), out var r)) return r;
                var list = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object) && c != typeof(Object) && c != typeof(Component) && c != typeof(Behaviour) && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject) && c != typeof(Transform); c = c.BaseType)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (copy && IsEngineType(c) ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerialized(f)) list.Add(f);
                return s_Cache[(t, copy)] = list.ToArray();
            }
        }
        public static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
            && (f.IsDefined(typeof(SerializeReference), true) || IsSerializableType(f.FieldType));
        public static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (ElementType(t) is Type e) return IsSerializableElement(e);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t == typeof(decimal)) return false;
            if (IsEngineType(t) && t.IsValueType) return true;
            return !t.IsAbstract && t.IsSerializable && (!t.IsGenericType || !t.IsGenericTypeDefinition) && !t.FullName.StartsWith("System.");
        }
        static bool IsSerializableElement(Type t) => ElementType(t) == null && IsSerializableType(t);
        // The element type of an array or a List<T>, else null.
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
    }

    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var go = CloneTree(srcGo.transform, map).gameObject;
                go.name = srcGo.name + "(Clone)";
                foreach (var kv in map) if (kv.Key is Component c && c is not Transform) CopyFields(c, (Component)kv.Value, map);
                var t = go.transform;
                t.SetParent(parent, worldStays);
                if (pos.HasValue) t.SetPositionAndRotation(pos.Value, rot.Value);
                go.m_Scene = parent ? parent.gameObject.scene : SceneManager.GetActiveScene();
                GameObject.ActivateTree(t, true);
                return map[original];
            }
            var clone = original is ScriptableObject ? ScriptableObject.CreateRaw(original.GetType()) : (Object)Activator.CreateInstance(original.GetType(), true);
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject so) so.StandInAwake();
            return clone;
        }
        static Transform CloneTree(Transform src, Dictionary<Object, Object> map)
        {
            var sg = src.gameObject;
            var go = new GameObject(sg.name, src is RectTransform, false) { tag = sg.tag, layer = sg.layer };
            go.m_ActiveSelf = sg.activeSelf;
            var t = go.transform;
            t.localPosition = src.localPosition; t.localRotation = src.localRotation; t.localScale = src.localScale;
            if (src is RectTransform sr) ((RectTransform)t).CopyFrom(sr);
            map[sg] = go; map[src] = t;
            foreach (var c in sg.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (var ch in src.m_Children) { var ct = CloneTree(ch, map); ct.m_Parent = t; t.m_Children.Add(ct); }
            return t;
        }
        public static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serial.Fields(src.GetType(), true)) f.SetValue(dst, Copy(f.GetValue(src), map, 0));
        }
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is Delegate) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(Copy(e, map, depth + 1));
                return l;
            }
            if (t.IsValueType && Serial.IsEngineType(t)) return v;
            // Values whose type lacks [Serializable] or sits in a System namespace, such as a
            // Dictionary in an engine type's field, are handed back as they are, so original and
            // clone share them, whereas a Unity clone gets its own copy of its state.
            if (!t.IsSerializable || t.FullName.StartsWith("System.")) return v;
            object n = t.IsValueType ? v : Serial.New(t);
            foreach (var f in Serial.Fields(t, false)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
