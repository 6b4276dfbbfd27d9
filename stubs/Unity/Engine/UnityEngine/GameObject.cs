// Stand-in for Unity's UnityEngine.GameObject (components, active state, lifecycle dispatch, Find): plain managed replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new();
        internal readonly List<Component> m_Components = new();
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        Transform m_Transform;
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool register)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneManager.GetActiveScene();
            s_All.Add(this);
        }
        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity rejects tags that its tag
        /// manager does not define.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Scene scene => m_Transform.m_Parent ? m_Transform.root.gameObject.m_Scene : m_Scene;
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent is null ? m_Scene.m_Handle != 0 : m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal bool IsAsset => scene.m_Handle == 0;
        // A prefab asset for the host's scene table: outside every scene, never awake, copied live by Instantiate.
        public static GameObject StandInPrefab(string name) => new(name, false, true) { m_Scene = default };
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy; m_ActiveSelf = value;
            if (was != activeInHierarchy) ActivateTree(m_Transform, value);
        }
        // Calls Awake/OnEnable (or OnDisable) on the subtree whose active-in-hierarchy state changed.
        internal static void ActivateTree(Transform t, bool on, bool root = true)
        {
            var go = t.gameObject;
            if (!root && !go.m_ActiveSelf || go.m_Destroyed || on && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed) { if (on) mb.Activate(); else mb.Deactivate(); }
            foreach (var ch in t.m_Children.ToArray()) ActivateTree(ch, on, false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : ReplaceWithRect();
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && !GetComponent(rc.m_Type0) && !rc.m_Type0.IsAbstract) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }
        RectTransform ReplaceWithRect()
        {
            var old = m_Transform; var r = new RectTransform { m_GameObject = this };
            r.m_Parent = old.m_Parent; r.m_Children.AddRange(old.m_Children);
            r.localPosition = old.localPosition; r.localRotation = old.localRotation; r.localScale = old.localScale;
            foreach (var ch in r.m_Children) ch.m_Parent = r;
            if (old.m_Parent is not null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = r;
            m_Components[0] = r; m_Transform = r; old.m_Destroyed = true;
            return r;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && (component is not Object o || o); }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Children(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Children(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)Parents(typeof(T), includeInactive).FirstOrDefault();
        IEnumerable<Component> Children(Type type, bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            foreach (var c in m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var ch in m_Transform.m_Children.ToArray()) foreach (var c in ch.gameObject.Children(type, inactive)) yield return c;
        }
        IEnumerable<Component> Parents(Type type, bool inactive)
        {
            for (var t = m_Transform; t is not null; t = t.m_Parent)
                if (inactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
        }

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/');
            int i = parts.IndexOf('/');
            if (i > 0)
            {
                foreach (var r in s_All.ToArray())
                    if (!r.m_Destroyed && r.transform.m_Parent is null && r.activeInHierarchy && r.name == parts[..i]) { var f = r.transform.Find(parts[(i + 1)..]); if (f && f.gameObject.activeInHierarchy) return f.gameObject; }
                return null;
            }
            return s_All.FirstOrDefault(g => !g.m_Destroyed && g.name == parts && g.activeInHierarchy && (!name.StartsWith('/') || g.transform.m_Parent is null));
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // A Cylinder gets a MeshCollider in this stub, while Unity gives it a CapsuleCollider.
            // Each component is also added only if a type of that name exists in this assembly.
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", type switch { PrimitiveType.Sphere => "SphereCollider", PrimitiveType.Capsule => "CapsuleCollider", PrimitiveType.Cube => "BoxCollider", _ => "MeshCollider" } })
            {
                var t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) ActivateTree(m_Transform, false);
            DestroyTree(m_Transform);
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
        }
        static void DestroyTree(Transform t)
        {
            var go = t.gameObject;
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb) mb.OnDestroyed();
            foreach (var ch in t.m_Children.ToArray()) DestroyTree(ch);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            s_All.Remove(go);
        }
    }
}
