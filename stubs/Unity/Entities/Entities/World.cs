// Stand-in for Unity.Entities.World and WorldUnmanaged: system registry, time, update of the root groups.
using System;
using System.Collections.Generic;
using System.Linq;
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
            EntityManager = new EntityManager();
            s_All.Add(this); s_BySeq[SequenceNumber] = this; IsCreated = true;
        }
        public string Name { get; }
        public WorldFlags Flags { get; }
        public int SequenceNumber { get; }
        public EntityManager EntityManager { get; }
        public bool IsCreated { get; private set; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged { w = this };
        public ref TimeData Time => ref m_Time;
        public void SetTime(TimeData t) => m_Time = t;
        public void PushTime(TimeData t) { m_TimeStack.Push(m_Time); m_Time = t; }
        public void PopTime() => m_Time = m_TimeStack.Pop();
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
        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase => (T)GetOrCreate(typeof(T)).Managed;
        public SystemHandle CreateSystem<T>() => CreateImpl(typeof(T)).Handle;
        public T CreateSystemManaged<T>() where T : ComponentSystemBase => (T)CreateImpl(typeof(T)).Managed;
        public SystemHandle GetExistingSystem(Type t) => Find(t)?.Handle ?? SystemHandle.Null;
        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)(m_Systems.FirstOrDefault(s => s.Instance is T)?.Managed);
        public void DestroySystemManaged(ComponentSystemBase sys) { if (sys?.m != null) Destroy(sys.m); }
        void Destroy(SystemImpl s)
        {
            foreach (var g in m_Systems.Select(x => x.Managed).OfType<ComponentSystemGroup>()) g.m_Systems.Remove(s);
            s.Destroy(); m_Systems.Remove(s); m_ById.Remove(s.Id);
            if (EntityManager.Exists(s.Entity)) EntityManager.DestroyEntity(s.Entity);
        }

        public void Update()
        {
            foreach (var t in new[] { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) })
                m_Systems.FirstOrDefault(s => t.IsAssignableFrom(s.Type))?.Update();
        }
        public void Dispose()
        {
            // In this stub, a second Dispose returns quietly, whereas Unity.Entities throws an
            // ArgumentException for a world that has already been disposed.
            if (!IsCreated) return;
            foreach (var s in m_Systems.ToArray().Reverse()) s.Destroy();
            m_Systems.Clear(); m_ById.Clear();
            EntityManager.DestroyAndResetAllEntities();
            IsCreated = false; s_All.Remove(this); s_BySeq.Remove(SequenceNumber);
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
            ScriptBehaviourUpdateOrder.Remove(this);
        }
    }

    public struct WorldUnmanaged
    {
        internal World w;
        public EntityManager EntityManager => w.EntityManager;
        public string Name => w.Name;
        public WorldFlags Flags => w.Flags;
        public ref TimeData Time => ref w.Time;
        public ref SystemState ResolveSystemStateRef(SystemHandle h) => ref h.Impl.State;
    }
}
