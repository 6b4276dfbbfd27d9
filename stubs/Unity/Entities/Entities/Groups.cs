// Stand-in for Unity.Entities standard system groups and entity command buffer systems.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Core;

namespace Unity.Entities
{
    public partial class InitializationSystemGroup : ComponentSystemGroup { }
    public partial class SimulationSystemGroup : ComponentSystemGroup { }
    public partial class PresentationSystemGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public partial class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        public FixedStepSimulationSystemGroup() { RateManager = new RateUtils.FixedRateCatchUpManager(1f / 60); }
    }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true), UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public partial class LateSimulationSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public partial class UpdateWorldTimeSystem : SystemBase
    {
        protected internal override void OnUpdate() { var dt = UnityEngine.Time.deltaTime; World.SetTime(new TimeData(World.Time.ElapsedTime + dt, dt)); }
    }

    public abstract partial class EntityCommandBufferSystem : SystemBase
    {
        internal readonly List<EntityCommandBuffer> m_Pending = new List<EntityCommandBuffer>();
        public EntityCommandBuffer CreateCommandBuffer() { var b = new EntityCommandBuffer(Allocator.TempJob); m_Pending.Add(b); return b; }
        protected internal override void OnUpdate()
        {
            while (m_Pending.Count > 0)
            {
                var l = m_Pending.ToArray(); m_Pending.Clear();
                foreach (var b in l) { b.Playback(EntityManager); b.Dispose(); }
            }
        }
    }
    // Each command buffer system's Singleton (a component on the system's own entity) is this nested type, one per TSelf.
    public abstract partial class EntityCommandBufferSystem<TSelf> : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData
        {
            internal SystemHandle m_System;
            /// <summary>
            /// The world argument is unused. The buffer goes straight into the owning system's
            /// pending list and is played back and disposed on that system's next update.
            /// </summary>
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => ((EntityCommandBufferSystem)m_System.Impl.Managed).CreateCommandBuffer();
        }
        protected internal override void OnCreate() => EntityManager.AddComponentData(SystemHandle, new Singleton { m_System = SystemHandle });
    }
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderLast = true)]
    public partial class EndInitializationEntityCommandBufferSystem : EntityCommandBufferSystem<EndInitializationEntityCommandBufferSystem> { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public partial class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem<BeginSimulationEntityCommandBufferSystem> { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public partial class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem<EndSimulationEntityCommandBufferSystem> { }
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
    public partial class BeginFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem<BeginFixedStepSimulationEntityCommandBufferSystem> { }
}
