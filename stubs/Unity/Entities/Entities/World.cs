// Stand-in for Unity.Entities.World and WorldUnmanaged: system registry, time, update of the root groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Core;

namespace Unity.Entities
{
    public partial class World : IDisposable
    {
        static readonly List<World> s_All = new List<World>();
        internal static readonly Dictionary<int, World> s_BySeq = new Dictionary<int, World>();
        static int s_Seq;
        public static IReadOnlyList<World> All => s_All;
        public static World DefaultGameObjectInjectionWorld { get; set; }

        internal readonly Dictionary<int, SystemImpl> m_ById = new Dictionary<int, SystemImpl>();
        internal readonly List<SystemImpl> m_Systems = new List<SystemImpl>();
        internal TimeData m_Time; readonly Stack<TimeData> m_TimeStack = new Stack<TimeData>();
        int m_NextId = 1;

        public World(string name, WorldFlags flags = WorldFlags.Simulation)
        {
            Name = name; Flags = flags; SequenceNumber = ++s_Seq;
            EntityManager = new EntityManager(this);
            s_All.Add(this); s_BySeq[SequenceNumber] = this; IsCreated = true;
        }
        public string Name { get; }
        public WorldFlags Flags { get; }
        public int SequenceNumber { get; }
        public EntityManager EntityManager { get; }
        public bool IsCreated { get; private set; }
        public bool QuitUpdate { get; set; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged { w = this };
        public ref TimeData Time => ref m_Time;
        public double ElapsedTime => m_Time.ElapsedTime;
        public void SetTime(TimeData t) => m_Time = t;
        public void PushTime(TimeData t) { m_TimeStack.Push(m_Time); m_Time = t; }
        public void PopTime() => m_Time = m_TimeStack.Pop();
        public IReadOnlyList<ComponentSystemBase> Systems => m_Systems.Select(s => s.Managed).Where(s => s != null).ToList();
        public override string ToString() => Name;

        internal SystemImpl Find(Type t) => m_Systems.FirstOrDefault(s => s.Type == t);
        internal SystemImpl CreateImpl(Type t)
        {
            if (t.IsAbstract || (!typeof(ComponentSystemBase).IsAssignableFrom(t) && !typeof(ISystem).IsAssignableFrom(t))) throw new ArgumentException($"{t} is not a system");
            var s = new SystemImpl { World = this, Type = t, Id = m_NextId++ };
            s.State = new SystemState { m = s };
            s.RequireMatching = t.IsDefined(typeof(RequireMatchingQueriesForUpdateAttribute), true);
            s.Instance = Activator.CreateInstance(t);
            if (s.Managed != null) s.Managed.m = s;
            s.Entity = EntityManager.CreateEntity(ComponentType.ReadWrite<SystemInstance>());
            EntityManager.SetName(s.Entity, t.Name);
            m_ById[s.Id] = s; m_Systems.Add(s);
            TypeManager.GetSystemTypeIndex(t);
            s.Create();
            return s;
        }
        SystemImpl GetOrCreate(Type t) => Find(t) ?? CreateImpl(t);

        public SystemHandle GetOrCreateSystem<T>() => GetOrCreate(typeof(T)).Handle;
        public SystemHandle GetOrCreateSystem(Type t) => GetOrCreate(t).Handle;
        public SystemHandle GetOrCreateSystem(SystemTypeIndex t) => GetOrCreate(t.Type).Handle;
        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase => (T)GetOrCreate(typeof(T)).Managed;
        public ComponentSystemBase GetOrCreateSystemManaged(Type t) => GetOrCreate(t).Managed;
        public SystemHandle CreateSystem<T>() => CreateImpl(typeof(T)).Handle;
        public SystemHandle CreateSystem(Type t) => CreateImpl(t).Handle;
        public T CreateSystemManaged<T>() where T : ComponentSystemBase => (T)CreateImpl(typeof(T)).Managed;
        public ComponentSystemBase CreateSystemManaged(Type t) => CreateImpl(t).Managed;
        public T AddSystemManaged<T>(T sys) where T : ComponentSystemBase
        {
            var s = new SystemImpl { World = this, Type = sys.GetType(), Id = m_NextId++, Instance = sys };
            s.State = new SystemState { m = s }; sys.m = s; s.RequireMatching = s.Type.IsDefined(typeof(RequireMatchingQueriesForUpdateAttribute), true);
            s.Entity = EntityManager.CreateEntity(ComponentType.ReadWrite<SystemInstance>());
            m_ById[s.Id] = s; m_Systems.Add(s); s.Create(); return sys;
        }
        public SystemHandle GetExistingSystem<T>() => Find(typeof(T))?.Handle ?? SystemHandle.Null;
        public SystemHandle GetExistingSystem(Type t) => Find(t)?.Handle ?? SystemHandle.Null;
        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)(m_Systems.FirstOrDefault(s => s.Instance is T)?.Managed);
        public ComponentSystemBase GetExistingSystemManaged(Type t) => Find(t)?.Managed;
        public void DestroySystem(SystemHandle h) { var s = h.Impl; if (s != null) Destroy(s); }
        public void DestroySystemManaged(ComponentSystemBase sys) { if (sys?.m != null) Destroy(sys.m); }
        void Destroy(SystemImpl s)
        {
            foreach (var g in m_Systems.Select(x => x.Managed).OfType<ComponentSystemGroup>()) g.m_Systems.Remove(s);
            s.Destroy(); m_Systems.Remove(s); m_ById.Remove(s.Id);
            if (EntityManager.Exists(s.Entity)) EntityManager.DestroyEntity(s.Entity);
        }
        public ref T GetUnsafeSystemRef<T>(SystemHandle h) where T : struct => ref Unsafe.Unbox<T>(h.Impl.Instance);

        public void Update()
        {
            foreach (var t in new[] { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) })
                m_Systems.FirstOrDefault(s => t.IsAssignableFrom(s.Type))?.Update();
        }
        public void Dispose()
        {
            if (!IsCreated) return;
            foreach (var s in m_Systems.ToArray().Reverse()) s.Destroy();
            m_Systems.Clear(); m_ById.Clear();
            EntityManager.DestroyAndResetAllEntities();
            IsCreated = false; s_All.Remove(this); s_BySeq.Remove(SequenceNumber);
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
            ScriptBehaviourUpdateOrder.Remove(this);
        }
        public static void DisposeAllWorlds() { foreach (var w in s_All.ToArray()) w.Dispose(); }
    }

    public struct WorldUnmanaged
    {
        internal World w;
        public EntityManager EntityManager => w.EntityManager;
        public string Name => w.Name;
        public WorldFlags Flags => w.Flags;
        public bool IsCreated => w != null && w.IsCreated;
        public ref TimeData Time => ref w.Time;
        public int SequenceNumber => w.SequenceNumber;
        public Allocator UpdateAllocator => Allocator.Temp;
        public World World => w;
        public ref T GetUnsafeSystemRef<T>(SystemHandle h) where T : struct => ref w.GetUnsafeSystemRef<T>(h);
        public ref SystemState ResolveSystemStateRef(SystemHandle h) => ref h.Impl.State;
        public SystemHandle GetExistingUnmanagedSystem<T>() where T : struct, ISystem => w.GetExistingSystem<T>();
        public SystemHandle GetExistingSystemState<T>() => w.GetExistingSystem<T>();
        public SystemHandle GetOrCreateUnmanagedSystem<T>() where T : struct, ISystem => w.GetOrCreateSystem<T>();
    }
}
