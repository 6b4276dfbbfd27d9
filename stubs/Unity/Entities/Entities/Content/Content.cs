// Stand-in for Unity.Entities.Content / Serialization (content delivery and weak references answer from in-process state: content is always local).
using System;
using UnityEngine;

namespace Unity.Entities.Content
{
    public enum ObjectLoadingStatus { None, Queued, Loading, Completed, Error }
    public struct WeakObjectReference<TObject> where TObject : UnityEngine.Object
    {
        static readonly System.Collections.Generic.List<TObject> s_Objs = new System.Collections.Generic.List<TObject>();
        int m_Id; ObjectLoadingStatus m_Status;
        public WeakObjectReference(TObject o) { m_Id = 0; m_Status = ObjectLoadingStatus.None; if (o != null) { s_Objs.Add(o); m_Id = s_Objs.Count; } }
        public bool IsReferenceValid => m_Id > 0;
        public ObjectLoadingStatus LoadingStatus => m_Id <= 0 ? ObjectLoadingStatus.None : m_Status;
        public TObject Result => m_Status == ObjectLoadingStatus.Completed && m_Id > 0 ? s_Objs[m_Id - 1] : null;
        public void LoadAsync() { if (m_Id > 0) m_Status = ObjectLoadingStatus.Completed; }
        public void Release() { m_Status = ObjectLoadingStatus.None; }
    }
    public static class ContentDeliveryGlobalState
    {
        public enum ContentUpdateState { None, UpdateFailedNoCache, NoContentAvailable, DownloadingContentSet, DownloadingContent, ContentReady, ContentUpToDate }
        public static ContentUpdateState CurrentContentUpdateState { get; private set; }
        public static void Initialize(string remoteUrlRoot, string cachePath, string initialContentSet, Action<ContentUpdateState> updateStateFunc)
        {
            CurrentContentUpdateState = ContentUpdateState.ContentUpToDate;
            updateStateFunc?.Invoke(CurrentContentUpdateState);
        }
    }
    public static class RuntimeContentManager
    {
        public static void Initialize() { }
        public static void Cleanup(out int unreleasedObjects) { unreleasedObjects = 0; }
    }
    public static class RuntimeContentSystem
    {
        public static void LoadContentCatalog(string remoteUrlRoot, string localCachePath, string initialContentSet, bool isDebug = false) { }
    }
}

namespace Unity.Entities.Serialization
{
    public struct EntityPrefabReference : IEquatable<EntityPrefabReference>
    {
        internal int m_Id;
        static readonly System.Collections.Generic.List<GameObject> s_Prefabs = new System.Collections.Generic.List<GameObject>();
        public EntityPrefabReference(GameObject prefab) { m_Id = 0; if (prefab != null) { s_Prefabs.Add(prefab); m_Id = s_Prefabs.Count; } }
        internal GameObject Prefab => m_Id > 0 ? s_Prefabs[m_Id - 1] : null;
        public bool IsReferenceValid => m_Id > 0;
        public bool Equals(EntityPrefabReference o) => m_Id == o.m_Id;
        public override bool Equals(object o) => o is EntityPrefabReference r && Equals(r);
        public override int GetHashCode() => m_Id;
    }
}

namespace Unity.Entities
{
    public struct UnityObjectRef<T> : IEquatable<UnityObjectRef<T>> where T : UnityEngine.Object
    {
        static readonly System.Collections.Generic.List<T> s_Objs = new System.Collections.Generic.List<T>();
        int m_Id;
        public T Value
        {
            get => m_Id > 0 ? s_Objs[m_Id - 1] : null;
            set { if (value == null) { m_Id = 0; return; } int i = s_Objs.IndexOf(value); if (i < 0) { s_Objs.Add(value); i = s_Objs.Count - 1; } m_Id = i + 1; }
        }
        public bool IsValid() => Value != null;
        public static implicit operator UnityObjectRef<T>(T o) => new UnityObjectRef<T> { Value = o };
        public static implicit operator T(UnityObjectRef<T> r) => r.Value;
        public bool Equals(UnityObjectRef<T> o) => m_Id == o.m_Id;
        public override bool Equals(object o) => o is UnityObjectRef<T> r && Equals(r);
        public override int GetHashCode() => m_Id;
    }
}

namespace Unity.Entities.Hybrid.Baking
{
    public struct AdditionalEntitiesBakingData : IBufferElementData { public Entity Value; }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility { public const int MaxJobThreadCount = 128; public static int JobWorkerCount => 0; }
}
