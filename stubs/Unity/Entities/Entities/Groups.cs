// Stand-in for Unity.Entities standard system groups and entity command buffer systems.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    public partial class InitializationSystemGroup : ComponentSystemGroup { }
    public partial class SimulationSystemGroup : ComponentSystemGroup { }
    public partial class PresentationSystemGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public partial class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        public FixedStepSimulationSystemGroup() { RateManager = new RateUtils.FixedRateCatchUpManager(1f / 60); }
        public float Timestep { get => RateManager?.Timestep ?? 0; set { if (RateManager != null) RateManager.Timestep = value; } }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true), UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public partial class LateSimulationSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public partial class UpdateWorldTimeSystem : SystemBase
    {
        protected internal override void OnUpdate() { var dt = UnityEngine.Time.deltaTime; World.SetTime(new TimeData(World.Time.ElapsedTime + dt, dt)); }
    }

    public interface IECBSingleton { void SetSystem(IntPtr system); }

    public abstract partial class EntityCommandBufferSystem : SystemBase
    {
        internal readonly List<EntityCommandBuffer> m_Pending = new List<EntityCommandBuffer>();
        IntPtr m_Self;
        protected internal override void OnCreate() { m_Self = GCHandle.ToIntPtr(GCHandle.Alloc(this)); }
        protected internal override void OnDestroy() { if (m_Self != IntPtr.Zero) GCHandle.FromIntPtr(m_Self).Free(); m_Self = IntPtr.Zero; }
        public EntityCommandBuffer CreateCommandBuffer() { var b = new EntityCommandBuffer(Allocator.TempJob); m_Pending.Add(b); return b; }
        public static EntityCommandBuffer CreateCommandBuffer(IntPtr system, WorldUnmanaged world) => ((EntityCommandBufferSystem)GCHandle.FromIntPtr(system).Target).CreateCommandBuffer();
        public void AddJobHandleForProducer(JobHandle h) { }
        protected void RegisterSingleton<T>() where T : struct, IComponentData, IECBSingleton
        {
            var s = default(T); s.SetSystem(m_Self);
            EntityManager.AddComponentData(SystemHandle, s);
        }
        protected internal override void OnUpdate()
        {
            while (m_Pending.Count > 0)
            {
                var l = m_Pending.ToArray(); m_Pending.Clear();
                foreach (var b in l) { if (b.ShouldPlayback) b.Playback(EntityManager); b.Dispose(); }
            }
        }
    }
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public partial class BeginInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderLast = true)]
    public partial class EndInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public partial class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public partial class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
    public partial class BeginFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderLast = true)]
    public partial class EndFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
    [UpdateInGroup(typeof(PresentationSystemGroup), OrderFirst = true)]
    public partial class BeginPresentationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            internal IntPtr m_System;
            public void SetSystem(IntPtr s) => m_System = s;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => EntityCommandBufferSystem.CreateCommandBuffer(m_System, world);
        }
        protected internal override void OnCreate() { base.OnCreate(); RegisterSingleton<Singleton>(); }
    }
}
