// Stand-in for Unity.Entities systems: SystemState, SystemHandle, ComponentSystemBase, SystemBase, ISystem, ComponentSystemGroup, rate managers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }
    public interface ISystemStartStop { void OnStartRunning(ref SystemState state); void OnStopRunning(ref SystemState state); }
    public interface ISystemCompilerGenerated { void OnCreateForCompiler(ref SystemState state) { } }

    public struct SystemHandle : IEquatable<SystemHandle>
    {
        internal int m_World, m_Id;
        public static SystemHandle Null => default;
        internal SystemImpl Impl => World.s_BySeq.TryGetValue(m_World, out var w) && w.m_ById.TryGetValue(m_Id, out var s) ? s : null;
        internal Entity Entity => Impl?.Entity ?? Entity.Null;
        public bool Equals(SystemHandle o) => m_World == o.m_World && m_Id == o.m_Id;
        public override bool Equals(object o) => o is SystemHandle s && Equals(s);
        public override int GetHashCode() => m_World * 7919 + m_Id;
        public static bool operator ==(SystemHandle a, SystemHandle b) => a.Equals(b);
        public static bool operator !=(SystemHandle a, SystemHandle b) => !a.Equals(b);
        public override string ToString() => Impl?.Type.Name ?? "SystemHandle.Null";
    }

    internal sealed class SystemImpl
    {
        [ThreadStatic] internal static SystemImpl Current;
        internal World World; internal Type Type; internal object Instance; internal SystemState State; internal int Id; internal Entity Entity;
        internal readonly List<EntityQuery> Queries = new List<EntityQuery>(), Required = new List<EntityQuery>();
        internal bool RequireMatching, Enabled = true, Running, Created;
        internal JobHandle Dependency;
        internal SystemHandle Handle => new SystemHandle { m_World = World.SequenceNumber, m_Id = Id };
        internal ComponentSystemBase Managed => Instance as ComponentSystemBase;
        internal void Run(Action f) { var prev = Current; Current = this; try { f(); } finally { Current = prev; } }
        internal bool ShouldRun()
        {
            // As Unity: required and matching queries are checked ignoring filters and enabled bits.
            if (Required.Count > 0 && Required.Any(q => q.IsEmptyIgnoreFilter)) return false;
            if (RequireMatching && Queries.Count > 0 && Queries.All(q => q.IsEmptyIgnoreFilter)) return false;
            return true;
        }
        internal void Create()
        {
            Run(() => { if (Managed != null) Managed.OnCreate(); else ((ISystem)Instance).OnCreate(ref State); });
            Created = true;
        }
        internal void Update()
        {
            if (!Created) return;
            var prev = Current; Current = this;
            // Systems run on Unity's main thread, under its SynchronizationContext (async void OnUpdate continues and reports there).
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(UnityEngine.UnitySynchronizationContext.Main);
            try
            {
                if (Enabled && ShouldRun())
                {
                    if (!Running) { Running = true; if (Managed != null) Managed.OnStartRunning(); else if (Instance is ISystemStartStop ss) ss.OnStartRunning(ref State); }
                    if (Managed != null) Managed.OnUpdate(); else ((ISystem)Instance).OnUpdate(ref State);
                }
                else if (Running) { Running = false; if (Managed != null) Managed.OnStopRunning(); else if (Instance is ISystemStartStop ss) ss.OnStopRunning(ref State); }
            }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            finally { Current = prev; System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
        }
        internal void Destroy()
        {
            if (!Created) return;
            Run(() =>
            {
                if (Running) { Running = false; if (Managed != null) Managed.OnStopRunning(); else if (Instance is ISystemStartStop ss) ss.OnStopRunning(ref State); }
                if (Managed != null) Managed.OnDestroy(); else ((ISystem)Instance).OnDestroy(ref State);
            });
            Created = false;
        }
        internal EntityQuery GetQuery(EntityQueryDesc[] d)
        {
            foreach (var q in Queries) if (Same(q.q.Descs, d)) return q;
            var n = new EntityQuery(World.EntityManager, d); Queries.Add(n); return n;
        }
        static bool Same(EntityQueryDesc[] a, EntityQueryDesc[] b) => a.Length == b.Length && a.Zip(b, (x, y) => x.Options == y.Options && Eq(x.All, y.All) && Eq(x.Any, y.Any) && Eq(x.None, y.None) && Eq(x.Disabled, y.Disabled) && Eq(x.Absent, y.Absent) && Eq(x.Present, y.Present)).All(v => v);
        static bool Eq(ComponentType[] a, ComponentType[] b) => a.Select(t => t.TypeIndex.Value).OrderBy(v => v).SequenceEqual(b.Select(t => t.TypeIndex.Value).OrderBy(v => v));
    }

    public partial struct SystemState
    {
        internal SystemImpl m;
        public EntityManager EntityManager => m.World.EntityManager;
        public World World => m.World;
        public WorldUnmanaged WorldUnmanaged => m.World.Unmanaged;
        public bool Enabled { set => m.Enabled = value; }
        public JobHandle Dependency { get => m.Dependency; set => m.Dependency = value; }
        /// <summary>
        /// Gives Allocator.Temp in this stub, whereas Unity hands out the world's own update
        /// allocator, which the world frees on its own after later updates.
        /// </summary>
        public Allocator WorldUpdateAllocator => Allocator.Temp;
        /// <summary>
        /// Does nothing in this stub, whereas Unity completes the system's Dependency job handle
        /// here.
        /// </summary>
        public void CompleteDependency() { }
        public void RequireForUpdate<T>() => m.Required.Add(m.GetQuery(new[] { new EntityQueryDesc { All = new[] { ComponentType.ReadOnly<T>() }, Options = EntityQueryOptions.IncludeSystems } }));
        public void RequireForUpdate(EntityQuery q) => m.Required.Add(q);
        public EntityQuery GetEntityQuery(params ComponentType[] types) => m.GetQuery(new[] { EntityQueryDesc.Of(types) });
        public EntityQuery GetEntityQuery(params EntityQueryDesc[] d) => m.GetQuery(d);
        public EntityQuery GetEntityQuery(in EntityQueryBuilder b) => m.GetQuery(b.Descs);
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => EntityManager.GetComponentLookup<T>(isReadOnly);
        public EntityStorageInfoLookup GetEntityStorageInfoLookup() => EntityManager.GetEntityStorageInfoLookup();
        public ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool isReadOnly = false) where T : struct => EntityManager.GetComponentTypeHandle<T>(isReadOnly);
    }

    public abstract partial class ComponentSystemBase
    {
        internal SystemImpl m;
        public World World => m?.World;
        public EntityManager EntityManager => m.World.EntityManager;
        public bool Enabled { set => m.Enabled = value; }
        public ref SystemState CheckedStateRef => ref m.State;
        public SystemHandle SystemHandle => m.Handle;
        protected internal virtual void OnCreate() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnStartRunning() { }
        protected internal virtual void OnStopRunning() { }
        protected internal abstract void OnUpdate();
        public void Update() => m.Update();
        protected internal EntityQuery GetEntityQuery(params ComponentType[] types) => m.State.GetEntityQuery(types);
        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] d) => m.State.GetEntityQuery(d);
        public void RequireForUpdate<T>() => m.State.RequireForUpdate<T>();
        public void RequireForUpdate(EntityQuery q) => m.State.RequireForUpdate(q);
    }

    public abstract partial class SystemBase : ComponentSystemBase
    {
        public JobHandle Dependency => m.Dependency;
        /// <summary>
        /// Empty here as well, while Unity's SystemBase.CompleteDependency completes the Dependency
        /// job handle.
        /// </summary>
        public void CompleteDependency() { }
        protected ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(this);
    }

    public interface IRateManager { bool ShouldGroupUpdate(ComponentSystemGroup group); }
    public static class RateUtils
    {
        public sealed class FixedRateCatchUpManager : IRateManager
        {
            double m_Last = -1, m_Acc; bool m_Pushed; int m_Steps;
            public FixedRateCatchUpManager(float timeStep) { Timestep = timeStep; }
            public float Timestep { get; }
            public bool ShouldGroupUpdate(ComponentSystemGroup group)
            {
                var w = group.World;
                if (m_Pushed) { w.PopTime(); m_Pushed = false; }
                else
                {
                    var t = w.Time; if (m_Last < 0) m_Last = t.ElapsedTime - t.DeltaTime;
                    m_Acc += t.ElapsedTime - m_Last; m_Last = t.ElapsedTime; m_Steps = 0;
                }
                if (m_Acc + 1e-6 < Timestep || m_Steps >= 4) { if (m_Steps >= 4) m_Acc = 0; return false; }
                m_Acc -= Timestep; m_Steps++;
                w.PushTime(new TimeData(m_Last - m_Acc, Timestep)); m_Pushed = true;
                return true;
            }
        }
    }

    public abstract partial class ComponentSystemGroup : SystemBase
    {
        internal readonly List<SystemImpl> m_Systems = new List<SystemImpl>();
        bool m_Dirty;
        public bool EnableSystemSorting { get; set; } = true;
        public IRateManager RateManager { get; set; }
        public void AddSystemToUpdateList(ComponentSystemBase s) => AddSystemToUpdateList(s.SystemHandle);
        public void AddSystemToUpdateList(SystemHandle h) { var s = h.Impl; if (s != null && !m_Systems.Contains(s)) { m_Systems.Add(s); m_Dirty = true; } }
        public void RemoveSystemFromUpdateList(ComponentSystemBase s) => RemoveSystemFromUpdateList(s.SystemHandle);
        public void RemoveSystemFromUpdateList(SystemHandle h) { m_Systems.Remove(h.Impl); m_Dirty = true; }
        public void SortSystems()
        {
            m_Dirty = false;
            if (!EnableSystemSorting) return;
            int Bucket(SystemImpl s) { var a = s.Type.GetCustomAttributes<UpdateInGroupAttribute>().FirstOrDefault(x => x.GroupType.IsAssignableFrom(GetType())); return a == null ? 1 : a.OrderFirst ? 0 : a.OrderLast ? 2 : 1; }
            var sorted = new List<SystemImpl>();
            foreach (var b in new[] { 0, 1, 2 })
            {
                var items = m_Systems.Where(s => Bucket(s) == b).OrderBy(s => s.Type.FullName, StringComparer.Ordinal).ToList();
                var after = items.ToDictionary(s => s, s => new HashSet<SystemImpl>());
                foreach (var s in items)
                {
                    foreach (var a in s.Type.GetCustomAttributes<UpdateAfterAttribute>()) foreach (var o in items) if (o != s && a.SystemType.IsAssignableFrom(o.Type)) after[s].Add(o);
                    foreach (var a in s.Type.GetCustomAttributes<UpdateBeforeAttribute>()) foreach (var o in items) if (o != s && a.SystemType.IsAssignableFrom(o.Type)) after[o].Add(s);
                }
                var done = new HashSet<SystemImpl>();
                while (done.Count < items.Count)
                {
                    var next = items.FirstOrDefault(s => !done.Contains(s) && after[s].All(done.Contains));
                    // A cycle is logged, then broken by taking the first system not yet placed,
                    // and sorting goes on; Unity throws a circular-dependency exception instead.
                    if (next == null) { UnityEngine.Debug.LogError($"Found a ordering cycle in {GetType().Name}"); next = items.First(s => !done.Contains(s)); }
                    done.Add(next); sorted.Add(next);
                }
            }
            m_Systems.Clear(); m_Systems.AddRange(sorted);
        }
        protected internal override void OnUpdate()
        {
            if (m_Dirty) SortSystems();
            if (RateManager == null) { UpdateAllSystems(); return; }
            while (RateManager.ShouldGroupUpdate(this)) UpdateAllSystems();
        }
        protected void UpdateAllSystems() { foreach (var s in m_Systems.ToArray()) if (s.Created) s.Update(); }
        protected internal override void OnDestroy() { m_Systems.Clear(); }
    }
}

namespace Unity.Core
{
    public readonly struct TimeData
    {
        public readonly double ElapsedTime; public readonly float DeltaTime;
        public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
    }
}
