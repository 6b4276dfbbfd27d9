// Stand-in for NetCode's physics lag compensation: a short history of collision worlds by server tick.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Systems;

namespace Unity.NetCode
{
    public struct PhysicsWorldHistorySingleton : IComponentData
    {
        /// <summary>
        /// The history sits in a managed list reached through a GCHandle, unlike NetCode, which
        /// keeps it in a fixed-size unmanaged buffer.
        /// </summary>
        internal IntPtr m_History;
        internal List<(NetworkTick tick, CollisionWorld world)> History => m_History == IntPtr.Zero ? null : (List<(NetworkTick, CollisionWorld)>)GCHandle.FromIntPtr(m_History).Target;
        public void GetCollisionWorldFromTick(NetworkTick tick, uint interpolationDelay, ref PhysicsWorld physicsWorld, out CollisionWorld collWorld, out NetworkTick expectedTick, out NetworkTick returnedTick)
        {
            expectedTick = tick; if (tick.IsValid) expectedTick.Subtract(interpolationDelay);
            collWorld = physicsWorld.CollisionWorld; returnedTick = tick;
            var h = History; if (h == null || h.Count == 0 || !expectedTick.IsValid) return;
            int best = -1, oldest = 0;
            for (int i = 0; i < h.Count; i++)
            {
                if (h[oldest].tick.IsNewerThan(h[i].tick)) oldest = i;
                if (!h[i].tick.IsNewerThan(expectedTick) && (best < 0 || h[i].tick.IsNewerThan(h[best].tick))) best = i;
            }
            if (best < 0) best = oldest;
            collWorld = h[best].world; returnedTick = h[best].tick;
        }
    }

    [UpdateInGroup(typeof(PhysicsInitializeGroup)), UpdateAfter(typeof(BuildPhysicsWorld))]
    public partial struct PhysicsWorldHistory : ISystem
    {
        const int Size = 16;
        EntityQuery m_Time, m_World; Entity m_Singleton;
        public void OnCreate(ref SystemState state)
        {
            m_Time = state.GetEntityQuery(typeof(NetworkTime)); m_World = state.GetEntityQuery(typeof(PhysicsWorldSingleton));
            m_Singleton = state.EntityManager.CreateEntity(typeof(PhysicsWorldHistorySingleton));
            state.EntityManager.SetComponentData(m_Singleton, new PhysicsWorldHistorySingleton { m_History = GCHandle.ToIntPtr(GCHandle.Alloc(new List<(NetworkTick, CollisionWorld)>())) });
        }
        public void OnDestroy(ref SystemState state)
        {
            if (!state.EntityManager.Exists(m_Singleton)) return;
            var s = state.EntityManager.GetComponentData<PhysicsWorldHistorySingleton>(m_Singleton);
            foreach (var (_, w) in s.History) w.Dispose();
            GCHandle.FromIntPtr(s.m_History).Free();
        }
        public void OnUpdate(ref SystemState state)
        {
            if (m_Time.IsEmpty || m_World.IsEmpty) return;
            var tick = m_Time.GetSingleton<NetworkTime>().ServerTick; if (!tick.IsValid) return;
            var h = state.EntityManager.GetComponentData<PhysicsWorldHistorySingleton>(m_Singleton).History;
            int at = h.FindIndex(x => x.tick == tick);
            if (at >= 0) { h[at].world.Dispose(); h.RemoveAt(at); }
            h.Add((tick, m_World.GetSingleton<PhysicsWorldSingleton>().CollisionWorld.Clone()));
            if (h.Count > Size) { h[0].world.Dispose(); h.RemoveAt(0); }
        }
    }
}
