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
    }
    public unsafe readonly struct RefRO<T> : IQueryTypeParameter where T : struct
    {
        readonly byte* p;
        public RefRO(void* ptr) { p = (byte*)ptr; }
        public ref readonly T ValueRO => ref Unsafe.AsRef<T>(p);
    }
    public unsafe readonly struct EnabledRefRW<T> : IQueryTypeParameter where T : struct
    {
        readonly ulong* w; readonly int bit;
        internal EnabledRefRW(ulong* word, int b) { w = word; bit = b; }
        public bool ValueRO => w != null && (*w & (1UL << bit)) != 0;
        public bool ValueRW { set { if (value) *w |= 1UL << bit; else *w &= ~(1UL << bit); } }
    }
    public unsafe readonly struct EnabledRefRO<T> : IQueryTypeParameter where T : struct
    {
        readonly ulong* w; readonly int bit;
        internal EnabledRefRO(ulong* word, int b) { w = word; bit = b; }
        public bool ValueRO => w != null && (*w & (1UL << bit)) != 0;
    }

    public unsafe struct DynamicBuffer<T> : IQueryTypeParameter, IEnumerable<T> where T : struct
    {
        internal BufferHeader* h;
        internal DynamicBuffer(BufferHeader* header) { h = header; }
        static int S => Unsafe.SizeOf<T>();
        public bool IsEmpty => h->Length == 0;
        public int Length => h->Length;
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
        public int Add(T v) { EnsureCapacity(h->Length + 1); h->Length++; this[h->Length - 1] = v; return h->Length - 1; }
        public void RemoveAt(int i) => RemoveRange(i, 1);
        public void RemoveRange(int i, int n) { Check(i); UnsafeUtility.MemMove(h->Pointer + (long)i * S, h->Pointer + (long)(i + n) * S, (long)(h->Length - i - n) * S); h->Length -= n; }
        public void Clear() => h->Length = 0;
        public NativeArray<T> AsNativeArray() => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(h->Pointer, h->Length, Allocator.None);
        public NativeArray<T> ToNativeArray(Allocator a) => new NativeArray<T>(AsNativeArray(), a);
        public void CopyFrom(NativeArray<T> a) { ResizeUninitialized(a.Length); UnsafeUtility.MemCpy(h->Pointer, a.GetUnsafeReadOnlyPtr(), (long)a.Length * S); }
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public unsafe struct ComponentLookup<T> where T : struct, IComponentData
    {
        internal EntityManager em; readonly TypeIndex t;
        /// <summary>
        /// The read-only flag is dropped, so writes through the indexer or SetComponentEnabled are
        /// allowed. Unity, with safety checks on, throws when a lookup created read-only is written
        /// to.
        /// </summary>
        internal ComponentLookup(EntityManager m, bool ro) { em = m; t = TypeManager.GetTypeIndex<T>(); }
        public T this[Entity e] { get => em.GetComponentData<T>(e); set => em.SetComponentData(e, value); }
        public bool HasComponent(Entity e) => em.HasComponent(e, ComponentType.ReadWrite(t));
        public bool TryGetComponent(Entity e, out T v) { var h = HasComponent(e); v = h ? em.GetComponentData<T>(e) : default; return h; }
        public RefRO<T> GetRefRO(Entity e) => new RefRO<T>(em.GetComponentDataRawRW(e, t));
        public bool IsComponentEnabled(Entity e) => em.IsComponentEnabled(e, ComponentType.ReadWrite(t));
        public void SetComponentEnabled(Entity e, bool v) => em.SetComponentEnabled(e, ComponentType.ReadWrite(t), v);
        public void Update(ref SystemState s) { em = s.EntityManager; }
    }

    public unsafe struct BufferLookup<T> where T : struct, IBufferElementData
    {
        internal EntityManager em;
        /// <summary>
        /// The read-only flag is ignored here as well.
        /// </summary>
        internal BufferLookup(EntityManager m, bool ro) { em = m; }
        public DynamicBuffer<T> this[Entity e] => em.GetBuffer<T>(e);
        public bool HasBuffer(Entity e) => em.HasComponent<T>(e);
    }

    public struct EntityStorageInfo { public ArchetypeChunk Chunk; public int IndexInChunk; }
    public struct EntityStorageInfoLookup
    {
        EntityManager em;
        internal EntityStorageInfoLookup(EntityManager m) { em = m; }
        public EntityStorageInfo this[Entity e] => em.GetStorageInfo(e);
    }

    public struct ComponentTypeHandle<T> where T : struct
    {
        internal TypeIndex t;
        /// <summary>
        /// Update does nothing in this stub, whereas Unity uses it to refresh the handle's safety
        /// and change-version state before each use.
        /// </summary>
        public void Update(ref SystemState s) { }
    }
    public struct EntityTypeHandle { }
    public struct DynamicComponentTypeHandle
    {
        internal TypeIndex t;
        internal DynamicComponentTypeHandle(ComponentType c) { t = c.TypeIndex; }
    }

    public unsafe struct UnsafeUntypedBufferAccessor
    {
        internal Chunk c; internal int col;
        public int ElementSize => c.A.Infos[col].ElementSize;
        BufferHeader* H(int i) => (BufferHeader*)c.Ptr(col, i);
        public void ResizeUninitialized(int i, int n)
        {
            var h = H(i); int es = ElementSize;
            if (n > h->Capacity) { var p = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, n * es)); if (h->Pointer != null) { UnsafeUtility.MemCpy(p, h->Pointer, (long)h->Length * es); NativeMemory.Free(h->Pointer); } h->Pointer = p; h->Capacity = n; }
            h->Length = n;
        }
        public void* GetUnsafePtr(int i) => H(i)->Pointer;
    }

    public unsafe struct ArchetypeChunk : IEquatable<ArchetypeChunk>
    {
        internal Chunk c;
        internal ArchetypeChunk(Chunk ch) { c = ch; }
        public int Count => c?.Count ?? 0;
        int Col(TypeIndex t) => c.A.Col.TryGetValue(t.Value, out var k) ? k : -1;
        public NativeArray<T> GetNativeArray<T>(ref ComponentTypeHandle<T> h) where T : struct, IComponentData { int k = Col(h.t); return k < 0 || c.Data[k] == null ? default : NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(c.Data[k], c.Count, Allocator.None); }
        public NativeArray<Entity> GetNativeArray(EntityTypeHandle h) => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Entity>(c.Entities, c.Count, Allocator.None);
        public UnsafeUntypedBufferAccessor GetUntypedBufferAccessor(ref DynamicComponentTypeHandle h) { int k = Col(h.t); return k < 0 ? default : new UnsafeUntypedBufferAccessor { c = c, col = k }; }
        public NativeArray<T> GetDynamicComponentDataArrayReinterpret<T>(ref DynamicComponentTypeHandle h, int expectedSize) where T : struct
        {
            int k = Col(h.t); if (k < 0 || c.Data[k] == null) return default;
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(c.Data[k], c.Count * expectedSize / Unsafe.SizeOf<T>(), Allocator.None);
        }
        public bool Equals(ArchetypeChunk o) => c == o.c;
        public override bool Equals(object o) => o is ArchetypeChunk a && Equals(a);
        public override int GetHashCode() => c?.GetHashCode() ?? 0;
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
                for (int i = 0; i < c.Count; i++) if (q.q.MatchRow(d, c, i)) { if (i < 64) m0 |= 1UL << i; else m1 |= 1UL << (i - 64); } else all = false;
                if (m0 == 0 && m1 == 0) { idx++; continue; }
                job.Execute(new ArchetypeChunk(c), idx++, !all, new v128(m0, m1));
            }
        }
        /// <summary>
        /// Both scheduling calls run the job at once on the calling thread through Run and return
        /// the dependency unchanged. Unity instead queues a job and returns a new handle that has
        /// to be completed.
        /// </summary>
        public static JobHandle Schedule<T>(this T job, EntityQuery q, JobHandle dep = default) where T : struct, IJobChunk { Run(job, q); return dep; }
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery q, JobHandle dep = default) where T : struct, IJobChunk { Run(job, q); return dep; }
    }
}
