// Stand-in for Unity NetCode's Hybrid presentation (GhostPresentationGameObjectSystem, GhostAnimationController, GhostPlayableBehaviour): data kept, nothing drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Playables;

namespace Unity.NetCode.Hybrid
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    public partial class GhostPresentationGameObjectSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            foreach (var e in GetEntityQuery(typeof(GameObject)).ToEntityArray(Unity.Collections.Allocator.Temp))
                foreach (var c in EntityManager.GetComponentObject<GameObject>(e).GetComponents<GhostAnimationController>()) (c.World, c.Entity) = (World, e);
        }
        public GameObject GetGameObjectForEntity(EntityManager entityManager, Entity entity)
            => entityManager.Exists(entity) && entityManager.HasComponent<GameObject>(entity) ? entityManager.GetComponentObject<GameObject>(entity) : null;
    }

    public class GhostAnimationController : MonoBehaviour
    {
        readonly Dictionary<Type, object> m_Data = new Dictionary<Type, object>();
        internal World World; internal Entity Entity;
        public ref T GetPlayableDataRef<T>() where T : unmanaged, IComponentData
        {
            if (World != null && World.EntityManager.HasComponent<T>(Entity)) return ref World.EntityManager.GetComponentDataRW<T>(Entity).ValueRW;
            if (!m_Data.TryGetValue(typeof(T), out var b)) m_Data[typeof(T)] = b = new StrongBox<T>();
            return ref ((StrongBox<T>)b).Value;
        }
        public T GetPlayableData<T>() where T : unmanaged, IComponentData => GetPlayableDataRef<T>();
        public T GetEntityComponentData<T>() where T : unmanaged, IComponentData
            => World != null && World.EntityManager.HasComponent<T>(Entity) ? World.EntityManager.GetComponentData<T>(Entity) : default;
        public void SetEntityComponentData<T>(T data) where T : unmanaged, IComponentData
        { if (World != null && World.EntityManager.HasComponent<T>(Entity)) World.EntityManager.SetComponentData(Entity, data); }
    }

    public abstract class GhostPlayableBehaviour : PlayableBehaviour
    {
        public abstract void PreparePredictedData(NetworkTick serverTick, float deltaTime, bool isRollback);
    }
}
