// Stand-in for Unity.Entities.Content / Serialization (content delivery and weak references answer from in-process state: content is always local).
using System;

namespace Unity.Entities.Content
{
    public enum ObjectLoadingStatus { None, Completed }
    // No line of the project makes a reference to an object, so every one is empty: not valid, never loading, no result.
    public struct WeakObjectReference<TObject> where TObject : UnityEngine.Object
    {
        public bool IsReferenceValid => false;
        public ObjectLoadingStatus LoadingStatus => ObjectLoadingStatus.None;
        public TObject Result => null;
        public void LoadAsync() { }
    }
    public static class ContentDeliveryGlobalState
    {
        public enum ContentUpdateState { None, NoContentAvailable, ContentReady, ContentUpToDate }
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
    // No line of the project makes a reference to a prefab, so every one is the empty one.
    public struct EntityPrefabReference : IEquatable<EntityPrefabReference>
    {
        public bool IsReferenceValid => false;
        public bool Equals(EntityPrefabReference o) => true;
        public override bool Equals(object o) => o is EntityPrefabReference;
        public override int GetHashCode() => 0;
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
        public static implicit operator UnityObjectRef<T>(T o) => new UnityObjectRef<T> { Value = o };
        public static implicit operator T(UnityObjectRef<T> r) => r.Value;
        public bool Equals(UnityObjectRef<T> o) => m_Id == o.m_Id;
        public override bool Equals(object o) => o is UnityObjectRef<T> r && Equals(r);
        public override int GetHashCode() => m_Id;
    }
}

namespace Unity.Entities.Hybrid.Baking
{
    public struct AdditionalEntitiesBakingData : IBufferElementData { } // the project only names the namespace in a using
}
