// Stand-in for Unity NetCode's Hybrid presentation (GhostPresentationGameObjectSystem, GhostAnimationController, GhostPlayableBehaviour): data kept, nothing drawn.
// A ghost whose prefab references a presentation prefab gets its own instance of the client GameObject, kept as the entity's GameObject,
// placed where the entity's LocalToWorld is each frame, and destroyed with it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Playables;

namespace Unity.NetCode.Hybrid
{
    public class GhostPresentationGameObjectPrefab : IComponentData { public GameObject Client; }
    public struct GhostPresentationGameObjectPrefabReference : IComponentData { public Entity Prefab; }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(PresentationSystemGroup))]
    public partial class GhostPresentationGameObjectSystem : SystemBase
    {
        readonly Dictionary<Entity, GameObject> m_Instances = new Dictionary<Entity, GameObject>();
        protected override void OnUpdate()
        {
            foreach (var kv in new List<KeyValuePair<Entity, GameObject>>(m_Instances))
                if (!EntityManager.Exists(kv.Key)) { UnityEngine.Object.Destroy(kv.Value); m_Instances.Remove(kv.Key); }
            foreach (var e in GetEntityQuery(new EntityQueryDesc { All = new ComponentType[] { typeof(GhostPresentationGameObjectPrefabReference) }, None = new ComponentType[] { typeof(GameObject) } }).ToEntityArray(Unity.Collections.Allocator.Temp))
            {
                var prefab = EntityManager.GetComponentObject<GhostPresentationGameObjectPrefab>(EntityManager.GetComponentData<GhostPresentationGameObjectPrefabReference>(e).Prefab).Client;
                if (prefab != null) EntityManager.AddComponentObject(e, m_Instances[e] = UnityEngine.Object.Instantiate(prefab));
            }
            foreach (var e in GetEntityQuery(typeof(GameObject)).ToEntityArray(Unity.Collections.Allocator.Temp))
            {
                var go = EntityManager.GetComponentObject<GameObject>(e);
                if (m_Instances.ContainsKey(e) && EntityManager.HasComponent<Unity.Transforms.LocalToWorld>(e))
                {
                    var ltw = EntityManager.GetComponentData<Unity.Transforms.LocalToWorld>(e);
                    go.transform.SetPositionAndRotation(ltw.Position, ltw.Rotation);
                }
                foreach (var c in go.GetComponents<GhostAnimationController>()) (c.World, c.Entity) = (World, e);
            }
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
