// Stand-in for Unity.Scenes: SceneSystem answers from in-process state (prefab references are baked at once; scenes count as loaded).
using Unity.Entities;
using Unity.Entities.Serialization;

namespace Unity.Scenes
{
    public struct RequestSceneLoaded : IComponentData { public SceneLoadFlags LoadFlags; }
    [System.Flags] public enum SceneLoadFlags { NewInstance = 1 << 1, BlockOnStreamIn = 1 << 2, DisableAutoLoad = 1 << 3, BlockOnImport = 1 << 4 }
    public struct PrefabRoot : IComponentData { public Entity Root; }
    public struct ResolvedSectionEntity : IBufferElementData { public Entity SectionEntity; }
    public static class SceneSystem
    {
        public enum SceneStreamingState { Unloaded, Loading, LoadedSectionEntities, LoadedSuccessfully, FailedLoadingSceneHeader, LoadedWithSectionErrors }
        public static SceneStreamingState GetSceneStreamingState(WorldUnmanaged world, Entity scene) => world.EntityManager.Exists(scene) ? SceneStreamingState.LoadedSuccessfully : SceneStreamingState.Unloaded;
        public static bool IsSectionLoaded(WorldUnmanaged world, Entity section) => world.EntityManager.Exists(section);
        public static Entity LoadPrefabAsync(WorldUnmanaged world, EntityPrefabReference prefab)
        {
            var go = prefab.Prefab; if (go == null) return Entity.Null;
            var em = world.EntityManager; var e = BakingUtility.BakeGameObjects(world.World, go)[0];
            if (!em.HasComponent<Prefab>(e)) em.AddComponent<Prefab>(e);
            var scene = em.CreateEntity(); em.AddComponentData(scene, new PrefabRoot { Root = e });
            return scene;
        }
    }
}
