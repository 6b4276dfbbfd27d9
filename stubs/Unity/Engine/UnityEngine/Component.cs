// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour (lifecycle by reflection, coroutines) and ScriptableObject: plain managed replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.CompareTag(t);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (this is MonoBehaviour mb) { if (m_GameObject.activeInHierarchy) mb.Deactivate(); mb.OnDestroyed(); }
            m_Destroyed = true;
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy) { if (value) mb.Activate(); else mb.Deactivate(); }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    // Per-type table of the Unity messages a script declares (any visibility, inherited too).
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Cache = new();
        /// <summary>
        /// The table has no entries for FixedUpdate, OnGUI, OnTriggerEnter, OnCollisionEnter and
        /// similar messages, which Unity also calls on scripts.
        /// </summary>
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        public int Order;
        public static Messages Of(Type t)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(t, out var m)) return m;
                MethodInfo F(string n) => Find(t, n);
                return s_Cache[t] = new Messages { Awake = F("Awake"), OnEnable = F("OnEnable"), Start = F("Start"), Update = F("Update"), LateUpdate = F("LateUpdate"), OnDisable = F("OnDisable"), OnDestroy = F("OnDestroy"), OnApplicationQuit = F("OnApplicationQuit"), Order = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder)))?.order ?? 0 };
            }
        }
        public static MethodInfo Find(Type t, string name)
        {
            for (var c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject) && c != typeof(object); c = c.BaseType)
            {
                var mi = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && !x.IsAbstract && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                if (mi != null) return mi;
            }
            return null;
        }
        public static object Call(object target, MethodInfo mi)
        {
            if (mi == null) return null;
            try { return mi.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_Live = new();
        internal bool m_Awoken, m_OnEnableCalled, m_Started;
        Messages m_Msg;
        internal Messages Msg => m_Msg ??= Messages.Of(GetType());

        internal void Activate()
        {
            if (UnityEngine.SceneManagement.SceneManager.s_Building) return;
            if (!m_Awoken)
            {
                m_Awoken = true; s_Live.Insert(s_Live.FindLastIndex(x => x.Msg.Order <= Msg.Order) + 1, this);
                Messages.Call(this, Msg.Awake);
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (m_Enabled && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                Messages.Call(this, Msg.OnEnable);
            }
        }
        internal void Deactivate()
        {
            if (!m_GameObject.activeInHierarchy) StopAllCoroutines();
            if (!m_OnEnableCalled) return;
            m_OnEnableCalled = false;
            Messages.Call(this, Msg.OnDisable);
        }
        internal void OnDestroyed()
        {
            if (m_Destroyed) return;
            if (m_OnEnableCalled) { m_OnEnableCalled = false; Messages.Call(this, Msg.OnDisable); }
            StopAllCoroutines();
            if (m_Awoken) Messages.Call(this, Msg.OnDestroy);
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        // Coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in Coroutine.s_All.ToArray()) if (c.m_Owner == this) c.Stop(); }

        // Per-frame dispatch, called by EngineLoop.
        internal static void RunStarts()
        {
            for (int guard = 0; guard < 16; guard++)
            {
                var todo = s_Live.Where(m => !m.m_Started && m.m_OnEnableCalled && !m.m_Destroyed).ToArray();
                if (todo.Length == 0) return;
                foreach (var m in todo)
                {
                    if (m.m_Started || !m.isActiveAndEnabled) continue;
                    m.m_Started = true;
                    if (Messages.Call(m, m.Msg.Start) is IEnumerator e && m) m.StartCoroutine(e);
                }
            }
        }
        internal static void RunEach(Func<Messages, MethodInfo> pick)
        {
            foreach (var m in s_Live.ToArray())
                if (m.m_Started && m.m_OnEnableCalled && !m.m_Destroyed && pick(m.Msg) is MethodInfo mi) Messages.Call(m, mi);
        }
        // Unity's OnMouseDown: a left press sends it to the scripts on the collider under the mouse, as Camera.main sees it.
        internal static void SendMouseDown()
        {
            // Only OnMouseDown is sent here. Unity also sends OnMouseUp, OnMouseDrag,
            // OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseUpAsButton.
            var cam = Camera.main;
            if (!Input.GetMouseButtonDown(0) || cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit)) return;
            foreach (var m in hit.collider.GetComponents<MonoBehaviour>())
                if (m.isActiveAndEnabled) Messages.Call(m, Messages.Find(m.GetType(), "OnMouseDown"));
        }
        internal static void Broadcast(Func<Messages, MethodInfo> pick)
        {
            foreach (var m in s_Live.ToArray()) if (!m.m_Destroyed && pick(m.Msg) is MethodInfo mi) Messages.Call(m, mi);
        }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new();
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) { var so = CreateRaw(type); so.StandInAwake(); return so; }
        internal static ScriptableObject CreateRaw(Type type) { var so = (ScriptableObject)Activator.CreateInstance(type, true); s_Live.Add(so); return so; }
        internal void StandInAwake() { var m = Messages.Of(GetType()); Messages.Call(this, m.Awake); Messages.Call(this, m.OnEnable); }
        internal override void DestroyNow() { var m = Messages.Of(GetType()); Messages.Call(this, m.OnDisable); Messages.Call(this, m.OnDestroy); m_Destroyed = true; s_Live.Remove(this); }
    }
}
