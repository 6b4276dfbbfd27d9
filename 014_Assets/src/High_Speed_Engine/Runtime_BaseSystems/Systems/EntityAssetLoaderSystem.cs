/*
 * Starts asynchronous prefab loads for entities that request one, in both server and client
 * simulation worlds. Each request entity goes through two steps. First it is given an
 * ImportEntityLoading component. Then the prefab load is started and recorded in that component,
 * and EntityPrefabImportReference is removed. EntityInstantiateSystem later reads the recorded
 * load.
 */
using Unity.Entities;
using Unity.Scenes;

namespace DORVILIN.ContentArchive.Systems
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct EntityAssetLoaderSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Once every reference has been consumed, the system stops updating until a new one
            // appears.
            state.RequireForUpdate<EntityPrefabImportReference>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Entities are copied to an array first, because adding a component is a structural
            // change and cannot happen while a query is being iterated.
            foreach (var e in SystemAPI.QueryBuilder()
                         .WithAll<EntityPrefabImportReference, RequestImportLoad>()
                         .WithNone<ImportEntityLoading, RequestImportUnload>()
                         .Build()
                         .ToEntityArray(Unity.Collections.Allocator.Temp))
            {
                state.EntityManager.AddComponentData(e, new ImportEntityLoading());
            }

            var loadQuery = SystemAPI.QueryBuilder()
                .WithAll<EntityPrefabImportReference, RequestImportLoad, ImportEntityLoading>()
                .WithNone<RequestImportUnload>()
                .Build();

            var importReferences = loadQuery.ToComponentDataArray<EntityPrefabImportReference>(Unity.Collections.Allocator.Temp);
            // ImportEntityLoading is a managed component, so each element is the component object
            // itself. The field writes below reach the entity without a SetComponentData call.
            var loadingDatas = loadQuery.ToComponentArray<ImportEntityLoading>();
            var entities = loadQuery.ToEntityArray(Unity.Collections.Allocator.Temp);

            for (var i = 0; i < importReferences.Length; i++)
            {
                var importReference = importReferences[i];
                var loading = loadingDatas[i];

                // An entity with an invalid reference is left unchanged, so it is retried every
                // frame.
                if (!importReference.Reference.IsReferenceValid)
                    continue;
                if (loading.Entity != Entity.Null)
                    continue;

                loading.Entity = SceneSystem.LoadPrefabAsync(state.WorldUnmanaged, importReference.Reference);
                loading.PrefabConfig = importReference.PrefabConfig;

                // Removing the reference takes the entity out of both queries from the next frame.
                // The Entity.Null check above also prevents a second load.
                state.EntityManager.RemoveComponent<EntityPrefabImportReference>(entities[i]);
            }
        }
    }
}
