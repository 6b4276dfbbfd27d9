/*
 * This sets the presentation GameObjects of character entities flagged as owner initialized to
 * render shadows only, so their meshes are not drawn but still cast shadows. The work happens
 * once, when the system starts running, which the query requirement delays until a matching entity
 * exists.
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
    public class OwnerPlayerInitializationClientSystem : SystemBase
    {
        EntityQuery query;

        [Preserve]
        protected override void OnCreate()
        {
            query = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<FirstPersonCharacterControl, OwnerCharacterInitialized>()
                .Build(EntityManager);

            RequireForUpdate(query);
        }

        [Preserve]
        protected override void OnStartRunning()
        {
            // Disabling the system first stops it from running again, so entities that match later
            // are not processed.
            Enabled = false;

            // Initialize character objects in the world
            using NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);

            foreach (var entity in entities)
            {
                var obj = World.GetExistingSystemManaged<GhostPresentationGameObjectSystem>().GetGameObjectForEntity(EntityManager, entity);
                obj.GetComponent<RendererModeController>().SetRenderShadowMode(ShadowCastingMode.ShadowsOnly);
            }
        }

        /// <summary>
        /// This is empty because SystemBase requires an OnUpdate override, and all the work happens
        /// in OnStartRunning.
        /// </summary>
        [Preserve]
        protected override void OnUpdate()
        {
        }

        [Preserve]
        public OwnerPlayerInitializationClientSystem()
        {
        }
    }
}
