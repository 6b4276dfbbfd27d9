// Stand-in for Unity.Entities access types: RefRW/RefRO/EnabledRef*, DynamicBuffer, lookups, type handles, ArchetypeChunk, IJobChunk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Entities
{
    public unsafe readonly struct RefRW<T> : IQueryTypeParameter where T : struct
    {
        readonly byte* p;
        public RefRW(void* ptr) { p = (byte*)ptr; }
        public ref T ValueRW => ref Unsafe.AsRef<T>(p);
        public ref readonly T ValueRO => ref Unsafe.AsRef<T>(p);
        public bool IsValid => p != null;
    }
    public unsafe readonly struct RefRO<T> : IQueryTypeParameter where T : struct
    {
        readonly byte* p;
        public RefRO(void* ptr) { p = (byte*)ptr; }
        public ref readonly T ValueRO => ref Unsafe.AsRef<T>(p);
        public bool IsValid => p != null;
    }
    public unsafe readonly struct EnabledRefRW<T> : IQueryTypeParameter where T : struct
    {
        readonly ulong* w; readonly int bit;
        internal EnabledRefRW(ulong* word, int b) { w = word; bit = b; }
        public bool ValueRO => w != null && (*w & (1UL << bit)) != 0;
        public bool ValueRW { get => ValueRO; set { if (value) *w |= 1UL << bit; else *w &= ~(1UL << bit); } }
        public bool IsValid => w != null;
    }
    public unsafe readonly struct EnabledRefRO<T> : IQueryTypeParameter where T : struct
    {
        readonly ulong* w; readonly int bit;
        internal EnabledRefRO(ulong* word, int b) { w = word; bit = b; }
        public bool ValueRO => w != null && (*w & (1UL << bit)) != 0;
        public bool IsValid => w != null;
    }

    public unsafe struct DynamicBuffer<T> : IQueryTypeParameter, IEnumerable<T> where T : struct
    {
        internal BufferHeader* h;
        internal DynamicBuffer(BufferHeader* header) { h = header; }
        static int S => Unsafe.SizeOf<T>();
        public bool IsCreated => h != null;
        public bool IsEmpty => h->Length == 0;
        public int Length { get => h->Length; set => ResizeUninitialized(value); }
        public int Capacity { get => h->Capacity; set => EnsureCapacity(value); }
        public T this[int i]
        {
            get { Check(i); return Unsafe.Read<T>(h->Pointer + (long)i * S); }
            set { Check(i); Unsafe.Write(h->Pointer + (long)i * S, value); }
        }
        void Check(int i) { if ((uint)i >= (uint)h->Length) throw new IndexOutOfRangeException($"Index {i} is out of range in DynamicBuffer of '{h->Length}' Length."); }
        public ref T ElementAt(int i) { Check(i); return ref Unsafe.AsRef<T>(h->Pointer + (long)i * S); }
        public void EnsureCapacity(int n)
        {
            if (n <= h->Capacity) return;
            int cap = Math.Max(n, Math.Max(8, h->Capacity * 2));
            var p = (byte*)NativeMemory.AllocZeroed((nuint)((long)cap * S));
            if (h->Pointer != null) { UnsafeUtility.MemCpy(p, h->Pointer, (long)h->Length * S); NativeMemory.Free(h->Pointer); }
            h->Pointer = p; h->Capacity = cap;
        }
        public void ResizeUninitialized(int n) { EnsureCapacity(n); h->Length = n; }
        public void Resize(int n, NativeArrayOptions o) { int old = h->Length; ResizeUninitialized(n); if (n > old) UnsafeUtility.MemClear(h->Pointer + (long)old * S, (long)(n - old) * S); }
        public int Add(T v) { EnsureCapacity(h->Length + 1); h->Length++; this[h->Length - 1] = v; return h->Length - 1; }
        public void AddRange(NativeArray<T> a) { for (int i = 0; i < a.Length; i++) Add(a[i]); }
        public void Insert(int i, T v) { Add(v); UnsafeUtility.MemMove(h->Pointer + (long)(i + 1) * S, h->Pointer + (long)i * S, (long)(h->Length - 1 - i) * S); this[i] = v; }
        public void RemoveAt(int i) => RemoveRange(i, 1);
        public void RemoveRange(int i, int n) { Check(i); UnsafeUtility.MemMove(h->Pointer + (long)i * S, h->Pointer + (long)(i + n) * S, (long)(h->Length - i - n) * S); h->Length -= n; }
        public void RemoveAtSwapBack(int i) { Check(i); this[i] = this[h->Length - 1]; h->Length--; }
        public void Clear() => h->Length = 0;
        public void TrimExcess() { }
        public NativeArray<T> AsNativeArray() => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(h->Pointer, h->Length, Allocator.None);
        public NativeArray<T> ToNativeArray(Allocator a) => new NativeArray<T>(AsNativeArray(), a);
        public void CopyFrom(NativeArray<T> a) { ResizeUninitialized(a.Length); UnsafeUtility.MemCpy(h->Pointer, a.GetUnsafeReadOnlyPtr(), (long)a.Length * S); }
        public void CopyFrom(DynamicBuffer<T> b) => CopyFrom(b.AsNativeArray());
        public void CopyFrom(T[] a) { ResizeUninitialized(a.Length); for (int i = 0; i < a.Length; i++) this[i] = a[i]; }
        public DynamicBuffer<U> Reinterpret<U>() where U : struct { if (Unsafe.SizeOf<U>() != S) throw new InvalidOperationException("Reinterpret size mismatch"); return new DynamicBuffer<U>(h); }
        public void* GetUnsafePtr() => h->Pointer;
        public void* GetUnsafeReadOnlyPtr() => h->Pointer;
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public unsafe struct ComponentLookup<T> where T : struct, IComponentData
    {
        internal EntityManager em; readonly TypeIndex t;
        internal ComponentLookup(EntityManager m, bool ro) { em = m; t = TypeManager.GetTypeIndex<T>(); }
        public T this[Entity e] { get => em.GetComponentData<T>(e); set => em.SetComponentData(e, value); }
        public bool HasComponent(Entity e) => em.HasComponent(e, ComponentType.ReadWrite(t));
        public bool HasComponent(Entity e, out bool entityExists) { entityExists = em.Exists(e); return HasComponent(e); }
        public bool HasComponent(SystemHandle s) => HasComponent(s.Entity);
        public bool TryGetComponent(Entity e, out T v) { var h = HasComponent(e); v = h ? em.GetComponentData<T>(e) : default; return h; }
        public bool TryGetComponent(Entity e, out T v, out bool entityExists) { entityExists = em.Exists(e); return TryGetComponent(e, out v); }
        public bool EntityExists(Entity e) => em.Exists(e);
        public RefRW<T> GetRefRW(Entity e) => new RefRW<T>(em.GetComponentDataRawRW(e, t));
        public RefRO<T> GetRefRO(Entity e) => new RefRO<T>(em.GetComponentDataRawRW(e, t));
        public RefRW<T> GetRefRWOptional(Entity e) => HasComponent(e) ? GetRefRW(e) : default;
        public RefRO<T> GetRefROOptional(Entity e) => HasComponent(e) ? GetRefRO(e) : default;
        public bool IsComponentEnabled(Entity e) => em.IsComponentEnabled(e, ComponentType.ReadWrite(t));
        public void SetComponentEnabled(Entity e, bool v) => em.SetComponentEnabled(e, ComponentType.ReadWrite(t), v);
        public EnabledRefRW<T2> GetEnabledRefRW<T2>(Entity e) where T2 : struct, IComponentData, IEnableableComponent { int c = em.ColOf(e, t, out var r); return new EnabledRefRW<T2>(r.C.Enabled + c * 2 + (r.I >> 6), r.I & 63); }
        public EnabledRefRO<T2> GetEnabledRefRO<T2>(Entity e) where T2 : struct, IComponentData, IEnableableComponent { int c = em.ColOf(e, t, out var r); return new EnabledRefRO<T2>(r.C.Enabled + c * 2 + (r.I >> 6), r.I & 63); }
        public bool DidChange(Entity e, uint version) => true;
        public void Update(ref SystemState s) { em = s.EntityManager; }
        public void Update(SystemBase s) { em = s.EntityManager; }
    }

    public unsafe struct BufferLookup<T> where T : struct, IBufferElementData
    {
        internal EntityManager em;
        internal BufferLookup(EntityManager m, bool ro) { em = m; }
        public DynamicBuffer<T> this[Entity e] => em.GetBuffer<T>(e);
        public bool HasBuffer(Entity e) => em.HasComponent<T>(e);
        public bool HasComponent(Entity e) => em.HasComponent<T>(e);
        public bool TryGetBuffer(Entity e, out DynamicBuffer<T> b) { var h = HasBuffer(e); b = h ? em.GetBuffer<T>(e) : default; return h; }
        public bool EntityExists(Entity e) => em.Exists(e);
        public bool IsBufferEnabled(Entity e) => em.IsComponentEnabled<T>(e);
        public void SetBufferEnabled(Entity e, bool v) => em.SetComponentEnabled<T>(e, v);
        public bool DidChange(Entity e, uint version) => true;
        public void Update(ref SystemState s) { em = s.EntityManager; }
        public void Update(SystemBase s) { em = s.EntityManager; }
    }

    public struct EntityStorageInfo { public ArchetypeChunk Chunk; public int IndexInChunk; }
    public struct EntityStorageInfoLookup
    {
        EntityManager em;
        internal EntityStorageInfoLookup(EntityManager m) { em = m; }
        public EntityStorageInfo this[Entity e] => em.GetStorageInfo(e);
        public bool Exists(Entity e) => em.Exists(e);
        public bool EntityExists(Entity e) => em.Exists(e);
        public void Update(ref SystemState s) { em = s.EntityManager; }
        public void Update(SystemBase s) { em = s.EntityManager; }
    }

    public struct ComponentTypeHandle<T> where T : struct
    {
        internal TypeIndex t; internal bool ro;
        internal ComponentTypeHandle(EntityManager m, bool r) { t = TypeManager.GetTypeIndex<T>(); ro = r; }
        public bool IsReadOnly => ro;
        public void Update(ref SystemState s) { }
        public void Update(SystemBase s) { }
    }
    public struct BufferTypeHandle<T> where T : struct, IBufferElementData
    {
        internal TypeIndex t;
        internal BufferTypeHandle(EntityManager m, bool r) { t = TypeManager.GetTypeIndex<T>(); }
        public void Update(ref SystemState s) { }
        public void Update(SystemBase s) { }
    }
    public struct SharedComponentTypeHandle<T> where T : struct, ISharedComponentData
    {
        internal TypeIndex t;
        internal SharedComponentTypeHandle(EntityManager m) { t = TypeManager.GetTypeIndex<T>(); }
        public void Update(ref SystemState s) { }
        public void Update(SystemBase s) { }
    }
    public struct EntityTypeHandle
    {
        internal EntityTypeHandle(EntityManager m) { }
        public void Update(ref SystemState s) { }
        public void Update(SystemBase s) { }
    }
    public struct DynamicComponentTypeHandle
    {
        internal TypeIndex t;
        internal DynamicComponentTypeHandle(EntityManager m, ComponentType c) { t = c.TypeIndex; }
        public TypeIndex TypeIndex => t;
        public void Update(ref SystemState s) { }
    }

    public unsafe struct BufferAccessor<T> where T : struct, IBufferElementData
    {
        internal Chunk c; internal int col;
        public int Length => c?.Count ?? 0;
        public DynamicBuffer<T> this[int i] => new DynamicBuffer<T>((BufferHeader*)c.Ptr(col, i));
    }
    public unsafe struct UnsafeUntypedBufferAccessor
    {
        internal Chunk c; internal int col;
        public int Length => c?.Count ?? 0;
        public int ElementSize => c.A.Infos[col].ElementSize;
        BufferHeader* H(int i) => (BufferHeader*)c.Ptr(col, i);
        public void ResizeUninitialized(int i, int n)
        {
            var h = H(i); int es = ElementSize;
            if (n > h->Capacity) { var p = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, n * es)); if (h->Pointer != null) { UnsafeUtility.MemCpy(p, h->Pointer, (long)h->Length * es); NativeMemory.Free(h->Pointer); } h->Pointer = p; h->Capacity = n; }
            h->Length = n;
        }
        public void* GetUnsafePtr(int i) => H(i)->Pointer;
        public void* GetUnsafeReadOnlyPtr(int i) => H(i)->Pointer;
        public void* GetUnsafePtrAndLength(int i, out int len) { len = H(i)->Length; return H(i)->Pointer; }
        public int GetBufferLength(int i) => H(i)->Length;
    }
    public unsafe struct EnabledMask
    {
        internal unsafe ulong* w; internal int count;
        public unsafe bool this[int i] { get => w != null && (w[i >> 6] & (1UL << (i & 63))) != 0; set { if (value) w[i >> 6] |= 1UL << (i & 63); else w[i >> 6] &= ~(1UL << (i & 63)); } }
        public unsafe EnabledRefRW<T> GetEnabledRefRW<T>(int i) where T : struct, IEnableableComponent => new EnabledRefRW<T>(w + (i >> 6), i & 63);
        public unsafe EnabledRefRO<T> GetEnabledRefRO<T>(int i) where T : struct, IEnableableComponent => new EnabledRefRO<T>(w + (i >> 6), i & 63);
    }

    public unsafe struct ArchetypeChunk : IEquatable<ArchetypeChunk>
    {
        internal Chunk c; internal EntityManager em;
        internal ArchetypeChunk(Chunk ch, EntityManager m) { c = ch; em = m; }
        public int Count => c?.Count ?? 0;
        public int Capacity => Chunk.Capacity;
        public bool Invalid() => c == null;
        public EntityArchetype Archetype => new EntityArchetype { A = c.A };
        int Col(TypeIndex t) => c.A.Col.TryGetValue(t.Value, out var k) ? k : -1;
        public NativeArray<T> GetNativeArray<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData { int k = Col(h.t); return k < 0 || c.Data[k] == null ? default : NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(c.Data[k], c.Count, Allocator.None); }
        public NativeArray<T> GetNativeArray<T>(ComponentTypeHandle<T> h) where T : struct, IComponentData => GetNativeArray(ref h);
        public NativeArray<Entity> GetNativeArray(EntityTypeHandle h) => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Entity>(c.Entities, c.Count, Allocator.None);
        public NativeArray<Entity> GetNativeArray(ref EntityTypeHandle h) => GetNativeArray(h);
        public void* GetComponentDataPtrRW<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData { int k = Col(h.t); return k < 0 ? null : c.Data[k]; }
        public void* GetComponentDataPtrRO<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData => GetComponentDataPtrRW(ref h);
        public void* GetRequiredComponentDataPtrRW<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData => GetComponentDataPtrRW(ref h);
        public void* GetRequiredComponentDataPtrRO<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData => GetComponentDataPtrRW(ref h);
        public BufferAccessor<T> GetBufferAccessor<T>(ref BufferTypeHandle<T> h) where T : struct, IBufferElementData { int k = Col(h.t); return k < 0 ? default : new BufferAccessor<T> { c = c, col = k }; }
        public BufferAccessor<T> GetBufferAccessor<T>(BufferTypeHandle<T> h) where T : struct, IBufferElementData => GetBufferAccessor(ref h);
        public UnsafeUntypedBufferAccessor GetUntypedBufferAccessor(ref DynamicComponentTypeHandle h) { int k = Col(h.t); return k < 0 ? default : new UnsafeUntypedBufferAccessor { c = c, col = k }; }
        public NativeArray<T> GetDynamicComponentDataArrayReinterpret<T>(ref DynamicComponentTypeHandle h, int expectedSize) where T : struct
        {
            int k = Col(h.t); if (k < 0 || c.Data[k] == null) return default;
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(c.Data[k], c.Count * expectedSize / Unsafe.SizeOf<T>(), Allocator.None);
        }
        public bool Has<T>(ref ComponentTypeHandle<T> h) where T : struct => Col(h.t) >= 0;
        public bool Has<T>(ComponentTypeHandle<T> h) where T : struct => Col(h.t) >= 0;
        public bool Has<T>(ref BufferTypeHandle<T> h) where T : struct, IBufferElementData => Col(h.t) >= 0;
        public bool Has<T>() => Col(TypeManager.GetTypeIndex<T>()) >= 0;
        public bool Has(ref DynamicComponentTypeHandle h) => Col(h.t) >= 0;
        public bool Has<T>(ref SharedComponentTypeHandle<T> h) where T : struct, ISharedComponentData => Col(h.t) >= 0;
        public EnabledMask GetEnabledMask<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData, IEnableableComponent { int k = Col(h.t); return k < 0 ? default : new EnabledMask { w = c.Enabled + k * 2, count = c.Count }; }
        public bool IsComponentEnabled<T>(ref ComponentTypeHandle<T> h, int i) where T : struct, IEnableableComponent { int k = Col(h.t); return k >= 0 && c.GetEnabled(k, i); }
        public void SetComponentEnabled<T>(ref ComponentTypeHandle<T> h, int i, bool v) where T : struct, IEnableableComponent { int k = Col(h.t); if (k >= 0) c.SetEnabled(k, i, v); }
        public bool IsComponentEnabled<T>(ref BufferTypeHandle<T> h, int i) where T : struct, IBufferElementData, IEnableableComponent { int k = Col(h.t); return k >= 0 && c.GetEnabled(k, i); }
        public void SetComponentEnabled<T>(ref BufferTypeHandle<T> h, int i, bool v) where T : struct, IBufferElementData, IEnableableComponent { int k = Col(h.t); if (k >= 0) c.SetEnabled(k, i, v); }
        public T GetSharedComponent<T>(SharedComponentTypeHandle<T> h) where T : struct, ISharedComponentData { int k = Col(h.t); return k < 0 || c.Count == 0 ? default : (T)c.Objs[k][0]; }
        public T GetSharedComponentManaged<T>(SharedComponentTypeHandle<T> h, EntityManager m) where T : struct, ISharedComponentData => GetSharedComponent(h);
        public bool DidChange<T>(ref ComponentTypeHandle<T> h, uint version) where T : struct => true;
        public bool DidChange<T>(ref BufferTypeHandle<T> h, uint version) where T : struct, IBufferElementData => true;
        public uint GetChangeVersion<T>(ref ComponentTypeHandle<T> h) where T : struct => em?.m_Version ?? 0;
        public ulong SequenceNumber => (ulong)(c?.GetHashCode() ?? 0);
        public bool Equals(ArchetypeChunk o) => c == o.c;
        public override bool Equals(object o) => o is ArchetypeChunk a && Equals(a);
        public override int GetHashCode() => c?.GetHashCode() ?? 0;
        public static bool operator ==(ArchetypeChunk a, ArchetypeChunk b) => a.c == b.c;
        public static bool operator !=(ArchetypeChunk a, ArchetypeChunk b) => a.c != b.c;
    }

    public struct ChunkEntityEnumerator
    {
        readonly bool use; readonly v128 mask; readonly int count; int i;
        public ChunkEntityEnumerator(bool useEnabledMask, v128 chunkEnabledMask, int chunkEntityCount) { use = useEnabledMask; mask = chunkEnabledMask; count = chunkEntityCount; i = -1; }
        public bool NextEntityIndex(out int index)
        {
            while (++i < count) if (!use || ((i < 64 ? mask.ULong0 >> i : mask.ULong1 >> (i - 64)) & 1) != 0) { index = i; return true; }
            index = -1; return false;
        }
    }

    public interface IJobChunk { void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask); }
    public static class JobChunkExtensions
    {
        public static unsafe void Run<T>(this T job, EntityQuery q) where T : struct, IJobChunk
        {
            int idx = 0;
            foreach (var (c, d) in q.q.Chunks())
            {
                ulong m0 = 0, m1 = 0; bool all = true;
                for (int i = 0; i < c.Count; i++) if (q.q.MatchRow(d, c, i) && (q.q.Filter == null || q.q.Filter(c.Entities[i]))) { if (i < 64) m0 |= 1UL << i; else m1 |= 1UL << (i - 64); } else all = false;
                if (m0 == 0 && m1 == 0) { idx++; continue; }
                job.Execute(new ArchetypeChunk(c, q.q.Em), idx++, !all, new v128(m0, m1));
            }
        }
        public static JobHandle Schedule<T>(this T job, EntityQuery q, JobHandle dep = default) where T : struct, IJobChunk { Run(job, q); return dep; }
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery q, JobHandle dep = default) where T : struct, IJobChunk { Run(job, q); return dep; }
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery q, JobHandle dep, NativeArray<int> chunkBaseEntityIndices) where T : struct, IJobChunk { Run(job, q); return dep; }
    }
}
