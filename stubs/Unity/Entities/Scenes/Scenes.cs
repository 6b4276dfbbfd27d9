// Stand-in for Unity.Scenes: SceneSystem answers from in-process state (no prefab reference is ever made, so none loads; scenes count as loaded).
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
}
