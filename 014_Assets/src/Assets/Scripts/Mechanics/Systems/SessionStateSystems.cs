/*
 * Creates one SceneLoaded entity once every scene entity tagged RequestSceneLoaded has streamed
 * in, along with each section listed in its ResolvedSectionEntity buffer. Updates run only after
 * ClientSceneInitDone exists and at least one requesting scene has that buffer. Once SceneLoaded
 * exists, every later update returns at once. Because of DisableAutoCreation, the system runs only
 * in a world that adds it explicitly.
 */
namespace DORVILIN.Systems
{
    using DORVILIN.Core.Components;
    using DORVILIN.Mechanics.Components;
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Entities;
    using Unity.NetCode;
    using Unity.Scenes;
    using UnityEngine;
    using Components;

    [DisableAutoCreation]
    [BurstCompile]
    public partial struct SceneLoadedSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<ClientSceneInitDone>();
            state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<RequestSceneLoaded>().WithAll<ResolvedSectionEntity>()
                .Build());
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Stops a second SceneLoaded marker from being created once the first exists.
            if(SystemAPI.HasSingleton<SceneLoaded>())
                return;
            
            bool containsSection = false;
            bool allLoaded = true;
            
            // The scene's own streaming state is checked before its sections, and the first scene
            // or section not yet loaded ends the whole scan for this frame.
            foreach (var (section,scene) in SystemAPI.Query<DynamicBuffer<ResolvedSectionEntity>>().WithAll<RequestSceneLoaded>().WithEntityAccess())
            {
                containsSection = true;
                if (SceneSystem.GetSceneStreamingState(state.WorldUnmanaged, scene) !=
                    SceneSystem.SceneStreamingState.LoadedSuccessfully)
                {
                    allLoaded = false;
                    break;
                }

                for (int i = 0; i < section.Length; i++)
                {
                    if (!SceneSystem.IsSectionLoaded(state.WorldUnmanaged, section[i].SectionEntity))
                    {
                        allLoaded = false;
                        break;
                    }
                }

                // The inner break only leaves the section loop, so this carries it out of the
                // scene loop.
                if (!allLoaded)
                    break;
            }

            // containsSection stays false when no entity matched, which keeps an empty query from
            // counting as loaded.
            if (!containsSection || !allLoaded)
                return;
            
            var manager = state.EntityManager;
            
            // The EntityManager creates the entity immediately rather than through a command
            // buffer, so the next update's HasSingleton check sees it.
            var entity = manager.CreateEntity();
            
            Debug.LogError("Scene Loaded!");
            manager.AddComponentData(entity, new SceneLoaded(){isLoaded = true});
        }
    }
}
