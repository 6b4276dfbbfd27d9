// Stand-in for Unity.Entities.EntityManager: immediate structural changes over the chunk storage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Entities
{
    public struct EntityArchetype : IEquatable<EntityArchetype>
    {
        internal Archetype A;
        public bool Equals(EntityArchetype o) => A == o.A;
        public override bool Equals(object o) => o is EntityArchetype e && Equals(e);
        public override int GetHashCode() => A?.GetHashCode() ?? 0;
    }

    public unsafe sealed partial class EntityManager
    {
        internal struct Rec { public Chunk C; public int I; public int Version; }
        internal Rec[] m_Recs = new Rec[1024];
        internal int m_Next = 1; readonly Stack<int> m_Free = new Stack<int>();
        internal readonly List<Archetype> m_Archetypes = new List<Archetype>();
        readonly Dictionary<string, Archetype> m_ArchMap = new Dictionary<string, Archetype>();
        internal readonly Dictionary<Entity, string> m_Names = new Dictionary<Entity, string>();
        internal EntityManager() { }


        // ---- archetypes ----
        internal Archetype GetArchetype(IEnumerable<TypeIndex> types)
        {
            var arr = types.Append(TypeManager.GetTypeIndex<Simulate>()).Where(t => t.Value != 0).Distinct().OrderBy(t => t.Value).ToArray();
            var key = string.Join(",", arr.Select(t => t.Value));
            if (!m_ArchMap.TryGetValue(key, out var a)) { a = new Archetype(arr); m_ArchMap[key] = a; m_Archetypes.Add(a); }
            return a;
        }
        public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { A = GetArchetype(types.Select(t => t.TypeIndex)) };
        internal ref Rec R(Entity e)
        {
            if (!Exists(e)) throw new ArgumentException($"{e} does not exist");
            return ref m_Recs[e.Index];
        }
        public bool Exists(Entity entity) => entity.Index > 0 && entity.Index < m_Next && m_Recs[entity.Index].Version == entity.Version && m_Recs[entity.Index].C != null;
        internal Archetype ArchOf(Entity e) => R(e).C.A;

        Entity Alloc()
        {
            int i = m_Free.Count > 0 ? m_Free.Pop() : m_Next++;
            if (i >= m_Recs.Length) Array.Resize(ref m_Recs, m_Recs.Length * 2);
            if (m_Recs[i].Version == 0) m_Recs[i].Version = 1;
            return new Entity { Index = i, Version = m_Recs[i].Version };
        }
        void Place(Entity e, Archetype a)
        {
            var c = a.FreeChunk(); int i = c.Count++;
            c.Entities[i] = e; c.Clear(i);
            m_Recs[e.Index].C = c; m_Recs[e.Index].I = i;
        }
        void RemoveRow(Chunk c, int i)
        {
            int last = --c.Count;
            if (i != last)
            {
                c.CopyRow(last, c, i, true); var moved = c.Entities[last]; c.Entities[i] = moved; m_Recs[moved.Index].I = i;
            }
            c.Clear(last);
        }
        internal void Move(Entity e, Archetype to)
        {
            ref var r = ref R(e); var from = r.C; int fi = r.I;
            if (from.A == to) return;
            from.FreeBuffers(fi, to);
            var c = to.FreeChunk(); int ni = c.Count++; c.Entities[ni] = e; c.Clear(ni);
            from.CopyRow(fi, c, ni, false);
            RemoveRow(from, fi);
            r.C = c; r.I = ni;
        }

        // ---- creation / destruction ----
        public Entity CreateEntity() => CreateEntity(new EntityArchetype { A = GetArchetype(Array.Empty<TypeIndex>()) });
        public Entity CreateEntity(params ComponentType[] types) => CreateEntity(CreateArchetype(types));
        public Entity CreateEntity(EntityArchetype a) { var e = Alloc(); Place(e, a.A); return e; }
        /// <summary>
        /// Unity keeps an entity that has cleanup components alive, stripped down to those
        /// components. This stub removes every entity outright and frees its slot, with or without
        /// cleanup components.
        /// </summary>
        public void DestroyEntity(Entity entity)
        {
            if (!Exists(entity)) return;
            if (HasBuffer<LinkedEntityGroup>(entity))
            {
                var g = GetBuffer<LinkedEntityGroup>(entity).AsNativeArray().ToArray();
                foreach (var l in g) if (l.Value != entity) DestroyOne(l.Value);
            }
            DestroyOne(entity);
        }
        void DestroyOne(Entity e)
        {
            if (!Exists(e)) return;
            ref var r = ref m_Recs[e.Index]; r.C.FreeBuffers(r.I, null); RemoveRow(r.C, r.I);
            r.C = null; r.Version++; m_Free.Push(e.Index); m_Names.Remove(e);
        }
        public void DestroyAndResetAllEntities() { foreach (var e in GetAllEntitiesList(true)) DestroyOne(e); }

        public Entity Instantiate(Entity src)
        {
            var group = HasBuffer<LinkedEntityGroup>(src) ? GetBuffer<LinkedEntityGroup>(src).AsNativeArray().ToArray().Select(l => l.Value).ToArray() : new[] { src };
            if (group.Length == 0 || group[0] != src) group = new[] { src }.Concat(group.Where(x => x != src)).ToArray();
            var map = new Dictionary<Entity, Entity>(); var prefab = TypeManager.GetTypeIndex<Prefab>();
            foreach (var s in group)
            {
                if (!Exists(s)) continue;
                var sa = ArchOf(s); var a = GetArchetype(sa.Types.Where(t => t != prefab));
                var e = Alloc(); Place(e, a); ref var sr = ref m_Recs[s.Index]; ref var dr = ref m_Recs[e.Index];
                sr.C.CopyRow(sr.I, dr.C, dr.I, false);
                for (int c = 0; c < a.Types.Length; c++)
                    if (a.Infos[c].Kind == TypeManager.Kind.Buffer)
                    {
                        var h = (BufferHeader*)dr.C.Ptr(c, dr.I); var sz = a.Infos[c].ElementSize * h->Capacity;
                        var p = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, sz)); UnsafeUtility.MemCpy(p, h->Pointer, (long)a.Infos[c].ElementSize * h->Length); h->Pointer = p;
                    }
                    else if (a.Infos[c].Kind == TypeManager.Kind.Managed && dr.C.Objs[c][dr.I] is ICloneable cl) dr.C.Objs[c][dr.I] = cl.Clone();
                map[s] = e;
            }
            foreach (var e in map.Values) Remap(e, map);
            return map[src];
        }

        internal void Remap(Entity e, Dictionary<Entity, Entity> map) => Remap(e, x => map.TryGetValue(x, out var y) ? y : x);
        internal void Remap(Entity e, Func<Entity, Entity> f)
        {
            ref var r = ref m_Recs[e.Index]; var a = r.C.A;
            for (int c = 0; c < a.Types.Length; c++)
            {
                var inf = a.Infos[c]; if (inf.EntityOffsets == null || inf.EntityOffsets.Length == 0) continue;
                if (inf.Kind == TypeManager.Kind.Unmanaged) PatchEntities(r.C.Ptr(c, r.I), inf.EntityOffsets, f);
                else if (inf.Kind == TypeManager.Kind.Buffer)
                {
                    var h = (BufferHeader*)r.C.Ptr(c, r.I);
                    for (int i = 0; i < h->Length; i++) PatchEntities(h->Pointer + (long)i * inf.ElementSize, inf.EntityOffsets, f);
                }
            }
        }
        internal static void PatchEntities(byte* p, int[] offs, Func<Entity, Entity> f) { foreach (var o in offs) *(Entity*)(p + o) = f(*(Entity*)(p + o)); }

        // ---- add / remove ----
        public bool AddComponent(Entity entity, ComponentType t)
        {
            if (HasComponent(entity, t)) return false;
            Move(entity, GetArchetype(ArchOf(entity).Types.Append(t.TypeIndex))); return true;
        }
        public bool AddComponent<T>(Entity entity) => AddComponent(entity, ComponentType.ReadWrite<T>());
        public void AddComponent<T>(EntityQuery q) => AddComponent(q, ComponentType.ReadWrite<T>());
        public void AddComponent(EntityQuery q, ComponentType t) { foreach (var e in q.Entities()) AddComponent(e, t); }
        public bool AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData { var r = AddComponent<T>(entity); SetComponentData(entity, componentData); return r; }
        public bool RemoveComponent(Entity entity, ComponentType t)
        {
            if (!HasComponent(entity, t)) return false;
            Move(entity, GetArchetype(ArchOf(entity).Types.Where(x => x != t.TypeIndex))); return true;
        }
        public bool RemoveComponent<T>(Entity entity) => RemoveComponent(entity, ComponentType.ReadWrite<T>());

        // ---- access ----
        public bool HasComponent(Entity entity, ComponentType t) => Exists(entity) && ArchOf(entity).Has(t.TypeIndex);
        public bool HasComponent<T>(Entity entity) => HasComponent(entity, ComponentType.ReadWrite<T>());
        public bool HasBuffer<T>(Entity entity) where T : struct, IBufferElementData => HasComponent<T>(entity);
        internal int ColOf(Entity e, TypeIndex t, out Rec r)
        {
            r = R(e);
            if (!r.C.A.Col.TryGetValue(t.Value, out var c)) throw new ArgumentException($"{e} has no component {t}");
            return c;
        }
        /// <summary>Raw bytes of an unmanaged component (or the BufferHeader of a buffer) of an entity.</summary>
        public byte* GetComponentDataRawRW(Entity entity, TypeIndex t) { int c = ColOf(entity, t, out var r); return r.C.Data[c] == null ? null : r.C.Ptr(c, r.I); }
        public byte* GetComponentDataRawRO(Entity entity, TypeIndex t) => GetComponentDataRawRW(entity, t);
        public void SetComponentDataRaw(Entity entity, TypeIndex t, void* data, int size) { var p = GetComponentDataRawRW(entity, t); if (p != null) UnsafeUtility.MemCpy(p, data, size); }
        internal object GetObject(Entity e, TypeIndex t) { int c = ColOf(e, t, out var r); return r.C.Objs[c]?[r.I]; }
        internal void SetObject(Entity e, TypeIndex t, object o) { int c = ColOf(e, t, out var r); r.C.Objs[c][r.I] = o; }

        /// <summary>
        /// For a zero-sized type this returns default once the column is found, and
        /// SetComponentData writes nothing for one. Unity throws for zero-sized components in both
        /// calls.
        /// </summary>
        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
        {
            var t = TypeManager.GetTypeIndex<T>(); var inf = t.Info;
            if (inf.Kind == TypeManager.Kind.Managed) return GetObject(entity, t) is T componentData ? componentData : default;
            ColOf(entity, t, out _);
            return inf.IsZeroSized ? default : Unsafe.Read<T>(GetComponentDataRawRW(entity, t));
        }
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            var t = TypeManager.GetTypeIndex<T>(); var inf = t.Info;
            if (inf.Kind == TypeManager.Kind.Managed) { SetObject(entity, t, componentData); return; }
            ColOf(entity, t, out _);
            if (!inf.IsZeroSized) Unsafe.Write(GetComponentDataRawRW(entity, t), componentData);
        }
        public RefRW<T> GetComponentDataRW<T>(Entity entity) where T : struct, IComponentData => new RefRW<T>(GetComponentDataRawRW(entity, TypeManager.GetTypeIndex<T>()));
        public T GetComponentObject<T>(Entity entity) => (T)GetObject(entity, TypeManager.GetTypeIndex<T>());
        public void AddComponentObject(Entity entity, object o) { var t = TypeManager.GetTypeIndex(o.GetType()); AddComponent(entity, ComponentType.ReadWrite(t)); SetObject(entity, t, o); }
        /// <summary>
        /// There is no check that the type is enableable: a plain component just reads or sets its
        /// row's enabled bit. Unity throws an ArgumentException for a type that is not an
        /// IEnableableComponent, and this holds for SetComponentEnabled as well.
        /// </summary>
        public bool IsComponentEnabled<T>(Entity entity) => IsComponentEnabled(entity, ComponentType.ReadWrite<T>());
        public bool IsComponentEnabled(Entity entity, ComponentType t) { int c = ColOf(entity, t.TypeIndex, out var r); return r.C.GetEnabled(c, r.I); }
        public void SetComponentEnabled<T>(Entity entity, bool componentData) => SetComponentEnabled(entity, ComponentType.ReadWrite<T>(), componentData);
        public void SetComponentEnabled(Entity entity, ComponentType t, bool componentData) { int c = ColOf(entity, t.TypeIndex, out var r); r.C.SetEnabled(c, r.I, componentData); }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData { AddComponent<T>(entity); return GetBuffer<T>(entity); }
        /// <summary>
        /// The isReadOnly flag is ignored, so the buffer is always writable. Unity uses the flag
        /// for its safety checks.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData => new DynamicBuffer<T>((BufferHeader*)GetComponentDataRawRW(entity, TypeManager.GetTypeIndex<T>()));

        /// <summary>
        /// The value is stored per entity in the archetype's object column, so entities with
        /// different values share the same chunks. Unity puts entities in separate chunks by shared
        /// component value.
        /// </summary>
        public void AddSharedComponent<T>(Entity entity, T componentData) where T : struct, ISharedComponentData { AddComponent<T>(entity); SetObject(entity, TypeManager.GetTypeIndex<T>(), componentData); }
        public void AddSharedComponentManaged<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => AddSharedComponent(entity, componentData);
        public T GetSharedComponent<T>(Entity entity) where T : struct, ISharedComponentData => GetObject(entity, TypeManager.GetTypeIndex<T>()) is T componentData ? componentData : default;
        public T GetSharedComponentManaged<T>(Entity entity) where T : struct, ISharedComponentData => GetSharedComponent<T>(entity);
        public void SetSharedComponent<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => SetObject(entity, TypeManager.GetTypeIndex<T>(), componentData);

        public void SetName(Entity entity, string name) => m_Names[entity] = name;
        public string GetName(Entity entity) => m_Names.TryGetValue(entity, out var n) ? n : "";
        public void GetName(Entity entity, out FixedString64Bytes name) => name = GetName(entity);

        public NativeArray<ComponentType> GetComponentTypes(Entity entity, Allocator a = Allocator.Temp) => new NativeArray<ComponentType>(ArchOf(entity).Types.Select(ComponentType.ReadWrite).ToArray(), a);
        public EntityStorageInfo GetStorageInfo(Entity entity) { ref var r = ref R(entity); return new EntityStorageInfo { Chunk = new ArchetypeChunk(r.C), IndexInChunk = r.I }; }
        internal List<Entity> GetAllEntitiesList(bool withSystems)
        {
            var l = new List<Entity>();
            foreach (var a in m_Archetypes) if (withSystems || !a.System) foreach (var c in a.Chunks) for (int i = 0; i < c.Count; i++) l.Add(c.Entities[i]);
            return l;
        }

        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new EntityQuery(this, EntityQueryDesc.Of(types));
        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] d) => new EntityQuery(this, d);

        /// <summary>
        /// Empty body: nothing runs as a job here. Unity completes the scheduled jobs that access T
        /// before returning.
        /// </summary>
        public void CompleteDependencyBeforeRW<T>() { }
        /// <summary>
        /// The read-only flag is ignored and only the type index is recorded. Unity uses the flag
        /// for safety checks on the handle.
        /// </summary>
        public ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool ro) where T : struct => new ComponentTypeHandle<T> { t = TypeManager.GetTypeIndex<T>() };
        public EntityTypeHandle GetEntityTypeHandle() => default;
        public DynamicComponentTypeHandle GetDynamicComponentTypeHandle(ComponentType t) => new DynamicComponentTypeHandle(t);
        public ComponentLookup<T> GetComponentLookup<T>(bool ro = false) where T : struct, IComponentData => new ComponentLookup<T>(this, ro);
        public BufferLookup<T> GetBufferLookup<T>(bool ro = false) where T : struct, IBufferElementData => new BufferLookup<T>(this, ro);
        public EntityStorageInfoLookup GetEntityStorageInfoLookup() => new EntityStorageInfoLookup(this);
        public T GetAspect<T>(Entity entity) where T : struct, IAspect => QueryItem<T>.Make(this, entity);

        // system entities
        public bool AddComponentData<T>(SystemHandle s, T v) where T : struct, IComponentData => AddComponentData(s.Entity, v);
    }

    public static class EntityManagerManagedComponentExtensions
    {
        public static void AddComponentData<T>(this EntityManager em, Entity e, T v) where T : class, IComponentData => em.AddComponentObject(e, v);
    }
}
