// Stand-in for Unity.Entities.EntityCommandBuffer (+ParallelWriter): recorded commands played back in sort-key order; deferred entities remapped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Entities.LowLevel.Unsafe;

namespace Unity.Entities
{
    public unsafe struct EntityCommandBuffer : IDisposable
    {
        internal sealed class Data
        {
            internal readonly List<(int key, int seq, Action<EntityManager, Func<Entity, Entity>> cmd)> Cmds = new List<(int, int, Action<EntityManager, Func<Entity, Entity>>)>();
            internal readonly List<IntPtr> Temp = new List<IntPtr>();
            internal int Deferred, Seq; internal bool Played;
            internal readonly Dictionary<Entity, Entity> Map = new Dictionary<Entity, Entity>();
        }
        internal Data d;
        /// <summary>
        /// The allocator argument is ignored and commands are kept in managed lists, whereas Unity
        /// allocates the buffer's storage with the given allocator.
        /// </summary>
        public EntityCommandBuffer(Allocator a) { d = new Data(); }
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

        public Entity CreateEntity()
        {
            var e = NewDeferred(); var dd = d;
            Rec(0, (em, f) => dd.Map[e] = em.CreateEntity());
            return e;
        }
        public Entity Instantiate(Entity p)
        {
            var e = NewDeferred(); var dd = d;
            Rec(0, (em, f) => dd.Map[e] = em.Instantiate(f(p)));
            return e;
        }
        public void DestroyEntity(Entity e) => Rec(0, (em, f) => em.DestroyEntity(f(e)));
        public void AddComponent<T>(Entity e, T v) where T : struct, IComponentData => Rec(0, (em, f) => em.AddComponentData(f(e), Fix(v, f)));
        public void AddComponent<T>(Entity e) => Rec(0, (em, f) => em.AddComponent<T>(f(e)));
        public void AddComponent(Entity e, ComponentType t) => Rec(0, (em, f) => em.AddComponent(f(e), t));
        public void SetComponent<T>(Entity e, T v) where T : struct, IComponentData => Rec(0, (em, f) => em.SetComponentData(f(e), Fix(v, f)));
        public void RemoveComponent(Entity e, ComponentType t) => Rec(0, (em, f) => em.RemoveComponent(f(e), t));
        public void SetComponentEnabled<T>(Entity e, bool v) => Rec(0, (em, f) => em.SetComponentEnabled<T>(f(e), v));
        public void SetComponentEnabled(Entity e, ComponentType t, bool v) => Rec(0, (em, f) => em.SetComponentEnabled(f(e), t, v));
        public void SetName(Entity e, FixedString64Bytes n) { var s = n.ToString(); Rec(0, (em, f) => em.SetName(f(e), s)); }
        public void AppendToBuffer<T>(Entity e, T v) where T : struct, IBufferElementData => Rec(0, (em, f) => em.GetBuffer<T>(f(e)).Add(Fix(v, f)));
        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct, IBufferElementData
        {
            var b = TempBuffer<T>(out var hp);
            Rec(0, (em, f) => { em.AddComponent<T>(f(e)); CopyBuffer<T>(em, f(e), hp, f); });
            return b;
        }
        public DynamicBuffer<T> SetBuffer<T>(Entity e) where T : struct, IBufferElementData
        {
            var b = TempBuffer<T>(out var hp);
            Rec(0, (em, f) => CopyBuffer<T>(em, f(e), hp, f));
            return b;
        }

        public void Playback(EntityManager em)
        {
            if (d.Played) throw new InvalidOperationException("EntityCommandBuffer was already played back");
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

        /// <summary>
        /// Offers only adding, removing and enabling components, unlike Unity's ParallelWriter,
        /// which can also create, instantiate and destroy entities and set data and buffers.
        /// </summary>
        public struct ParallelWriter
        {
            internal EntityCommandBuffer b;
            void Rec(int key, Action<EntityManager, Func<Entity, Entity>> a) => b.Rec(key, a);
            public void AddComponent<T>(int k, Entity e, T v) where T : struct, IComponentData => Rec(k, (em, f) => em.AddComponentData(f(e), Fix(v, f)));
            public void AddComponent<T>(int k, Entity e) => Rec(k, (em, f) => em.AddComponent<T>(f(e)));
            public void RemoveComponent<T>(int k, Entity e) => Rec(k, (em, f) => em.RemoveComponent<T>(f(e)));
            public void SetComponentEnabled<T>(int k, Entity e, bool v) => Rec(k, (em, f) => em.SetComponentEnabled<T>(f(e), v));
        }
    }
}
