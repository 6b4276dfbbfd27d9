/*
 * On each client update, this finds character entities flagged as non-owner initialized and gets
 * the GameObject that GhostPresentationGameObjectSystem presents for each one. When the entity has
 * a PlayerCustomization, it passes that data to the object's PlayerCustomizationApplier. Nothing
 * here disables the system, so the customization is applied again on every update while matching
 * entities exist.
 */
using DORVILIN.Components;
using Unity.Entities;
using Unity.NetCode.Hybrid;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Systems
{
    [DisableAutoCreation]
    public class NonOwnerPlayerInitializationClientSystem : SystemBase
    {
        EntityQuery query;

        [Preserve]
        protected override void OnCreate()
        {
            query = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<FirstPersonCharacterControl, NonOwnerCharacterInitialized>()
                .Build(EntityManager);

            // OnUpdate is skipped while no entity has both components.
            RequireForUpdate(query);
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Initialize character objects in the world
            using NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);

            foreach (var entity in entities)
            {
                var obj = World.GetExistingSystemManaged<GhostPresentationGameObjectSystem>().GetGameObjectForEntity(EntityManager, entity);
                // Entities without PlayerCustomization keep their presentation unchanged.
                if (EntityManager.HasComponent<PlayerCustomization>(entity))
                {
                    var c = EntityManager.GetComponentData<PlayerCustomization>(entity);
                    obj.GetComponent<PlayerCustomizationApplier>().ApplyCustomization(c);
                }
            }
        }

        [Preserve]
        public NonOwnerPlayerInitializationClientSystem()
        {
        }
    }
}
