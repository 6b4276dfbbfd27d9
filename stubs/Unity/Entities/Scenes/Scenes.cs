// Stand-in for Unity.Scenes: SceneSystem answers from in-process state (no prefab reference is ever made, so none loads; scenes count as loaded).
// SubScene loads its baked entity scene into every game world when enabled and unloads it when disabled, as AutoLoadScene does;
// the baked content is what the host's scene entry hands it (StandInBakedContent makes the section's entities in a world).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Entities.Serialization;

namespace Unity.Scenes
{
    public struct RequestSceneLoaded : IComponentData { }
    public struct PrefabRoot : IComponentData { public Entity Root; }
    public struct ResolvedSectionEntity : IBufferElementData { public Entity SectionEntity; }
    public static class SceneSystem
    {
        public enum SceneStreamingState { Unloaded, LoadedSuccessfully }
        public static SceneStreamingState GetSceneStreamingState(WorldUnmanaged world, Entity scene) => world.EntityManager.Exists(scene) ? SceneStreamingState.LoadedSuccessfully : SceneStreamingState.Unloaded;
        public static bool IsSectionLoaded(WorldUnmanaged world, Entity section) => world.EntityManager.Exists(section);
        public static Entity LoadPrefabAsync(WorldUnmanaged world, EntityPrefabReference prefab) => Entity.Null;
    }

    public class SubScene : UnityEngine.MonoBehaviour
    {
        public Action<EntityManager> StandInBakedContent;
        readonly List<(World world, List<Entity> entities)> m_Loaded = new();

        void OnEnable()
        {
            foreach (var world in World.All.Where(w => (w.Flags & WorldFlags.Game) == WorldFlags.Game).ToArray())
            {
                var em = world.EntityManager;
                var before = new HashSet<Entity>(em.GetAllEntitiesList(false));
                var scene = em.CreateEntity(typeof(RequestSceneLoaded));
                var section = em.CreateEntity(typeof(RequestSceneLoaded));
                em.AddBuffer<ResolvedSectionEntity>(scene).Add(new ResolvedSectionEntity { SectionEntity = section });
                StandInBakedContent?.Invoke(em);
                m_Loaded.Add((world, em.GetAllEntitiesList(false).Where(e => !before.Contains(e)).ToList()));
            }
        }

        void OnDisable()
        {
            foreach (var (world, entities) in m_Loaded)
                if (world.IsCreated) foreach (var e in entities) if (world.EntityManager.Exists(e)) world.EntityManager.DestroyEntity(e);
            m_Loaded.Clear();
        }
    }
}
