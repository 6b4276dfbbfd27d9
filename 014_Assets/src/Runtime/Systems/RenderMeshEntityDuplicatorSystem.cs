/*
 * Turns each RenderDuplicateRequest element on a rendered entity into a separate render entity.
 * The new entity shares the source's RenderMeshArray and MaterialMeshInfo, sits at the requested
 * position with identity rotation, and takes the source's scale. The new entities are recorded in
 * the source's RenderableDuplicateReference buffer, and the request buffer is then cleared so each
 * request is handled only once.
 */
using DORVILIN.Components;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Rendering;
using Unity.Transforms;
 
namespace DORVILIN.Systems
{
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    public class RenderMeshEntityDuplicatorSystem : SystemBase
    {
        /// <summary>
        /// Duplicates never cast or receive shadows and always use layer 0, whatever the source's
        /// own settings are.
        /// </summary>
        private RenderMeshDescription _desc = new RenderMeshDescription(
            shadowCastingMode: UnityEngine.Rendering.ShadowCastingMode.Off,
            receiveShadows: false,
            layer: 0
        );

        private EntityQuery _query;
        protected override void OnCreate()
        {
            _query = GetEntityQuery(ComponentType.ReadOnly<RenderDuplicateRequest>(), ComponentType.ReadOnly<MaterialMeshInfo>(), ComponentType.ReadOnly<RenderMeshArray>(), ComponentType.ReadOnly<LocalTransform>());
            // Together with RequireMatchingQueriesForUpdate, the system skips updates when no
            // entity has all four components.
            RequireForUpdate(_query);
        }
        protected override void OnUpdate()
        {
            // Entities and component values are copied up front because the CreateEntity and
            // AddComponent calls below are structural changes.
            using (var onAttachedEntities = _query.ToEntityArray(Allocator.Temp))
            using (var transforms = _query.ToComponentDataArray<LocalTransform>(Allocator.Temp))
            using (var mmi = _query.ToComponentDataArray<MaterialMeshInfo>(Allocator.Temp))
            {
                for (int attachedEntitiesIndex = 0; attachedEntitiesIndex < onAttachedEntities.Length; attachedEntitiesIndex++)
                {
                    var entity = onAttachedEntities[attachedEntitiesIndex];
                    var localTransform = transforms[attachedEntitiesIndex];
                    var materialMeshInfo = mmi[attachedEntitiesIndex];
                    // RenderMeshArray is a managed shared component, so it can only be read on the
                    // main thread outside Burst.
                    var renderMeshArray = EntityManager.GetSharedComponentManaged<RenderMeshArray>(entity);
                    var renderDublicates = EntityManager.GetBuffer<RenderDuplicateRequest>(entity, false);
                    if (renderDublicates.Length > 0)
                    {
                        // Copied to a temporary array because the structural changes in this loop
                        // invalidate the DynamicBuffer handle.
                        NativeArray<RenderDuplicateRequest> renderDuplicates = renderDublicates.ToNativeArray(Allocator.Temp);
                        NativeArray<RenderableDuplicateReference> duplicateReferencies = new NativeArray<RenderableDuplicateReference>(renderDuplicates.Length, Allocator.Temp);
                        for (int i = 0; i < renderDuplicates.Length; i++)
                        {
                            Entity dublicate = EntityManager.CreateEntity();

                            RenderMeshUtility.AddComponents(
                  dublicate,
                  EntityManager,
                  in _desc,
                  renderMeshArray,
                  materialMeshInfo);
                            // Starts as a default value; the transform systems fill it in from the
                            // LocalTransform added below.
                            EntityManager.AddComponentData(dublicate, new LocalToWorld());
                            if(EntityManager.HasComponent<PostTransformMatrix>(entity))
                            EntityManager.AddComponentData(dublicate, EntityManager.GetComponentData<PostTransformMatrix>(entity));
                            EntityManager.AddComponentData(dublicate, new LocalTransform { Position = renderDuplicates[i].InitPostion, Rotation = quaternion.identity, Scale = localTransform.Scale });
                            duplicateReferencies[i] = new RenderableDuplicateReference { Dublicate = dublicate };
                        }
                        DynamicBuffer<RenderableDuplicateReference> refs;
                        if (!EntityManager.HasBuffer<RenderableDuplicateReference>(entity))
                        {
                            refs = EntityManager.AddBuffer<RenderableDuplicateReference>(entity);
                        }
                        else
                            refs = EntityManager.GetBuffer<RenderableDuplicateReference>(entity, false);
                        // CopyFrom replaces the whole buffer, so references from an earlier batch
                        // are dropped but those entities are not destroyed; for example, 3 earlier
                        // duplicates followed by 2 new requests leave 2 entries.
                        refs.CopyFrom(duplicateReferencies);
                        // The buffer is fetched again instead of reusing renderDublicates, because
                        // that handle is no longer valid after the structural changes above.
                        EntityManager.GetBuffer<RenderDuplicateRequest>(entity, false).Clear();
                        duplicateReferencies.Dispose();
                        renderDuplicates.Dispose();
                    }
                }
            }
        }
    }
}
