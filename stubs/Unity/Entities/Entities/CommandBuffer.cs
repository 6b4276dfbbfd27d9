// Stand-in for Unity.Entities.EntityCommandBuffer (+ParallelWriter): recorded commands played back in sort-key order; deferred entities remapped.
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
    public enum PlaybackPolicy { SinglePlayback, MultiPlayback }

    public unsafe struct EntityCommandBuffer : IDisposable
    {
        internal sealed class Data
        {
            internal readonly List<(int key, int seq, Action<EntityManager, Func<Entity, Entity>> cmd)> Cmds = new List<(int, int, Action<EntityManager, Func<Entity, Entity>>)>();
            internal readonly List<IntPtr> Temp = new List<IntPtr>();
            internal int Deferred, Seq; internal bool Played, Multi, Should = true;
            internal readonly Dictionary<Entity, Entity> Map = new Dictionary<Entity, Entity>();
        }
        internal Data d;
        public EntityCommandBuffer(Allocator a, PlaybackPolicy p = PlaybackPolicy.SinglePlayback) { d = new Data { Multi = p == PlaybackPolicy.MultiPlayback }; }
        public bool IsCreated => d != null;
        public bool IsEmpty => d.Cmds.Count == 0;
        public bool ShouldPlayback { get => d.Should; set => d.Should = value; }
        void Rec(int key, Action<EntityManager, Func<Entity, Entity>> a) { lock (d) d.Cmds.Add((key, d.Seq++, a)); }
        Entity NewDeferred() { lock (d) return new Entity { Index = -(++d.Deferred), Version = 0 }; }

        static T Fix<T>(T v, Func<Entity, Entity> f)
        {
            var inf = TypeManager.GetTypeInfo<T>();
            if (inf.Kind == TypeManager.Kind.Managed || inf.Kind == TypeManager.Kind.Shared || !inf.HasEntities) return v;
            EntityManager.PatchEntities((byte*)Unsafe.AsPointer(ref v), inf.EntityOffsets, f);
            return v;
        }
        DynamicBuffer<T> TempBuffer<T>(out IntPtr hp) where T : struct, IBufferElementData
        {
            var h = (BufferHeader*)NativeMemory.AllocZeroed((nuint)sizeof(BufferHeader)); hp = (IntPtr)h;
            lock (d) d.Temp.Add(hp); return new DynamicBuffer<T>(h);
        }
        static void CopyBuffer<T>(EntityManager em, Entity e, IntPtr hp, Func<Entity, Entity> f) where T : struct, IBufferElementData
        {
            var src = new DynamicBuffer<T>((BufferHeader*)hp); var dst = em.GetBuffer<T>(e);
            dst.ResizeUninitialized(src.Length);
            for (int i = 0; i < src.Length; i++) dst[i] = Fix(src[i], f);
        }

        public Entity CreateEntity() => CreateEntity(0, default);
        public Entity CreateEntity(EntityArchetype a) => CreateEntity(0, a);
        internal Entity CreateEntity(int key, EntityArchetype a)
        {
            var e = NewDeferred(); var dd = d;
            Rec(key, (em, f) => { var n = a.Valid ? em.CreateEntity(a) : em.CreateEntity(); dd.Map[e] = n; });
            return e;
        }
        public Entity Instantiate(Entity p) => Instantiate(0, p);
        internal Entity Instantiate(int key, Entity p)
        {
            var e = NewDeferred(); var dd = d;
            Rec(key, (em, f) => dd.Map[e] = em.Instantiate(f(p)));
            return e;
        }
        public void Instantiate(Entity p, NativeArray<Entity> outp) { for (int i = 0; i < outp.Length; i++) outp[i] = Instantiate(p); }
        public void DestroyEntity(Entity e) => Rec(0, (em, f) => em.DestroyEntity(f(e)));
        public void DestroyEntity(NativeArray<Entity> es) { foreach (var e in es.ToArray()) DestroyEntity(e); }
        public void DestroyEntity(EntityQuery q, EntityQueryCaptureMode m = EntityQueryCaptureMode.AtRecord) { var l = q.Entities(); Rec(0, (em, f) => { foreach (var e in l) em.DestroyEntity(e); }); }
        public void AddComponent<T>(Entity e, T v) where T : struct, IComponentData => Rec(0, (em, f) => em.AddComponentData(f(e), Fix(v, f)));
        public void AddComponent<T>(Entity e) => Rec(0, (em, f) => em.AddComponent<T>(f(e)));
        public void AddComponent(Entity e, ComponentType t) => Rec(0, (em, f) => em.AddComponent(f(e), t));
        public void AddComponent(Entity e, ComponentTypeSet t) => Rec(0, (em, f) => em.AddComponent(f(e), t));
        public void AddComponent<T>(NativeArray<Entity> es, T v) where T : struct, IComponentData { foreach (var e in es.ToArray()) AddComponent(e, v); }
        public void AddComponent<T>(EntityQuery q, EntityQueryCaptureMode m = EntityQueryCaptureMode.AtRecord) { var l = q.Entities(); Rec(0, (em, f) => { foreach (var e in l) em.AddComponent<T>(e); }); }
        public void AddComponent(EntityQuery q, ComponentType t, EntityQueryCaptureMode m = EntityQueryCaptureMode.AtRecord) { var l = q.Entities(); Rec(0, (em, f) => { foreach (var e in l) em.AddComponent(e, t); }); }
        public void AddComponentObject(Entity e, object o) => Rec(0, (em, f) => em.AddComponentObject(f(e), o));
        public void SetComponentObject(Entity e, ComponentType t, object o) => Rec(0, (em, f) => em.SetComponentObject(f(e), t, o));
        public void SetComponent<T>(Entity e, T v) where T : struct, IComponentData => Rec(0, (em, f) => em.SetComponentData(f(e), Fix(v, f)));
        public void RemoveComponent<T>(Entity e) => Rec(0, (em, f) => em.RemoveComponent<T>(f(e)));
        public void RemoveComponent(Entity e, ComponentType t) => Rec(0, (em, f) => em.RemoveComponent(f(e), t));
        public void RemoveComponent(Entity e, ComponentTypeSet t) => Rec(0, (em, f) => em.RemoveComponent(f(e), t));
        public void RemoveComponent<T>(EntityQuery q, EntityQueryCaptureMode m = EntityQueryCaptureMode.AtRecord) { var l = q.Entities(); Rec(0, (em, f) => { foreach (var e in l) em.RemoveComponent<T>(e); }); }
        public void SetComponentEnabled<T>(Entity e, bool v) => Rec(0, (em, f) => em.SetComponentEnabled<T>(f(e), v));
        public void SetComponentEnabled(Entity e, ComponentType t, bool v) => Rec(0, (em, f) => em.SetComponentEnabled(f(e), t, v));
        public void SetName(Entity e, FixedString64Bytes n) { var s = n.ToString(); Rec(0, (em, f) => em.SetName(f(e), s)); }
        public void AddSharedComponent<T>(Entity e, T v) where T : struct, ISharedComponentData => Rec(0, (em, f) => em.AddSharedComponent(f(e), v));
        public void SetSharedComponent<T>(Entity e, T v) where T : struct, ISharedComponentData => Rec(0, (em, f) => em.SetSharedComponent(f(e), v));
        public void AppendToBuffer<T>(Entity e, T v) where T : struct, IBufferElementData => Rec(0, (em, f) => em.GetBuffer<T>(f(e)).Add(Fix(v, f)));
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData => AddBuffer<T>(0, e);
        internal DynamicBuffer<T> AddBuffer<T>(int key, Entity e) where T : struct, IBufferElementData
        {
            var b = TempBuffer<T>(out var hp);
            Rec(key, (em, f) => { em.AddComponent<T>(f(e)); CopyBuffer<T>(em, f(e), hp, f); });
            return b;
        }
        public DynamicBuffer<T> SetBuffer<T>(Entity e) where T : struct, IBufferElementData => SetBuffer<T>(0, e);
        internal DynamicBuffer<T> SetBuffer<T>(int key, Entity e) where T : struct, IBufferElementData
        {
            var b = TempBuffer<T>(out var hp);
            Rec(key, (em, f) => CopyBuffer<T>(em, f(e), hp, f));
            return b;
        }

        public void Playback(EntityManager em)
        {
            if (d.Played && !d.Multi) throw new InvalidOperationException("EntityCommandBuffer was already played back");
            d.Played = true; d.Map.Clear();
            var dd = d;
            Entity F(Entity x) => x.Index < 0 ? (dd.Map.TryGetValue(x, out var y) ? y : throw new InvalidOperationException("Deferred entity was not created in this EntityCommandBuffer")) : x;
            List<(int key, int seq, Action<EntityManager, Func<Entity, Entity>> cmd)> cmds;
            lock (d) cmds = d.Cmds.OrderBy(c => c.key).ThenBy(c => c.seq).ToList();
            foreach (var c in cmds) c.cmd(em, F);
        }
        public void Dispose()
        {
            if (d == null) return;
            lock (d) { foreach (var p in d.Temp) { var h = (BufferHeader*)p; if (h->Pointer != null) NativeMemory.Free(h->Pointer); NativeMemory.Free(h); } d.Temp.Clear(); d.Cmds.Clear(); }
        }
        public ParallelWriter AsParallelWriter() => new ParallelWriter { b = this };

        public struct ParallelWriter
        {
            internal EntityCommandBuffer b;
            void Rec(int key, Action<EntityManager, Func<Entity, Entity>> a) => b.Rec(key, a);
            public Entity CreateEntity(int k, EntityArchetype a) => b.CreateEntity(k, a);
            public Entity CreateEntity(int k) => b.CreateEntity(k, default);
            public Entity Instantiate(int k, Entity p) => b.Instantiate(k, p);
            public void DestroyEntity(int k, Entity e) => Rec(k, (em, f) => em.DestroyEntity(f(e)));
            public void AddComponent<T>(int k, Entity e, T v) where T : struct, IComponentData => Rec(k, (em, f) => em.AddComponentData(f(e), Fix(v, f)));
            public void AddComponent<T>(int k, Entity e) => Rec(k, (em, f) => em.AddComponent<T>(f(e)));
            public void AddComponent(int k, Entity e, ComponentType t) => Rec(k, (em, f) => em.AddComponent(f(e), t));
            public void SetComponent<T>(int k, Entity e, T v) where T : struct, IComponentData => Rec(k, (em, f) => em.SetComponentData(f(e), Fix(v, f)));
            public void RemoveComponent<T>(int k, Entity e) => Rec(k, (em, f) => em.RemoveComponent<T>(f(e)));
            public void RemoveComponent(int k, Entity e, ComponentType t) => Rec(k, (em, f) => em.RemoveComponent(f(e), t));
            public void SetComponentEnabled<T>(int k, Entity e, bool v) => Rec(k, (em, f) => em.SetComponentEnabled<T>(f(e), v));
            public void AppendToBuffer<T>(int k, Entity e, T v) where T : struct, IBufferElementData => Rec(k, (em, f) => em.GetBuffer<T>(f(e)).Add(Fix(v, f)));
            public DynamicBuffer<T> AddBuffer<T>(int k, Entity e) where T : struct, IBufferElementData => b.AddBuffer<T>(k, e);
            public DynamicBuffer<T> SetBuffer<T>(int k, Entity e) where T : struct, IBufferElementData => b.SetBuffer<T>(k, e);
            public void SetName(int k, Entity e, FixedString64Bytes n) { var s = n.ToString(); Rec(k, (em, f) => em.SetName(f(e), s)); }
        }
    }
    public enum EntityQueryCaptureMode { AtRecord, AtPlayback }
}
