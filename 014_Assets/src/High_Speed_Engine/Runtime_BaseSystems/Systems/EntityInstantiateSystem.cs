/*
 * Instantiates each loaded prefab once, on the server only, after EntityAssetLoaderSystem has
 * started the load. Each entity is polled every frame until its load succeeds. The prefab root is
 * then instantiated at the configured position, and RequestImportLoad is removed so the entity
 * leaves the query.
 */
using Unity.Entities;
using Unity.Scenes;
using Unity.Transforms;

namespace DORVILIN.ContentArchive.Systems
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    [UpdateAfter(typeof(EntityAssetLoaderSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct EntityInstantiateSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<ImportEntityLoading>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var loadingEntityQuerie = SystemAPI.QueryBuilder()
                .WithAll<ImportEntityLoading, RequestImportLoad>()
                .WithNone<RequestImportUnload>()
                .Build();

            // These are managed components, so assigning loadingData.Instance below updates the
            // entity's component directly.
            var arrayLoadingDatas = loadingEntityQuerie.ToComponentArray<ImportEntityLoading>();
            var arrayEntity = loadingEntityQuerie.ToEntityArray(Unity.Collections.Allocator.Temp);

            for (var i = 0; i < arrayLoadingDatas.Length; i++) 
            {
                var loadingData = arrayLoadingDatas[i];

                if (loadingData.Instance != Entity.Null)
                    continue;

                // Loads that are still streaming or have failed are skipped and checked again next
                // frame.
                if (SceneSystem.GetSceneStreamingState(state.WorldUnmanaged, loadingData.Entity)
                    != SceneSystem.SceneStreamingState.LoadedSuccessfully)
                   continue;

                var prefabRoot = state.EntityManager.GetComponentData<PrefabRoot>(loadingData.Entity);

                loadingData.Instance = state.EntityManager.Instantiate(prefabRoot.Root);

                // FromPosition sets identity rotation and scale 1, so only the position is taken
                // from PrefabConfig.
                state.EntityManager.SetComponentData(loadingData.Instance, LocalTransform.FromPosition(loadingData.PrefabConfig.Position));

                // The load request is removed here, but Instance stays recorded in the managed
                // component.
                state.EntityManager.RemoveComponent<RequestImportLoad>(arrayEntity[i]);
            }
        }
    }
}
