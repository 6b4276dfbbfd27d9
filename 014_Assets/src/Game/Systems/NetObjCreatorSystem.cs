/*
 * Turns each prepared graph prefab into a NetCode ghost prefab and, on the server, queues a
 * request entity that references it. Static colliders get a fixed collision filter, bodies with
 * velocity are placed in physics world index 0, and the identity's ghost type selects the single
 * supported ghost mode. Its query matches what GraphPrefabPreparationSystem produces, and removing
 * the identity, prepared marker and index afterwards makes each prefab convert only once.
 */
using DORVILIN.Core.Components.Network;
using DORVILIN.Components;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Aspects;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    [UpdateAfter(typeof(GraphPrefabPreparationSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct NetObjCreatorSystem : ISystem
    {
        /// <summary>
        /// Prepared entities that still carry an identity and an index, i.e. prefabs awaiting
        /// conversion.
        /// </summary>
        private EntityQuery _netQuere;

        public void OnCreate(ref SystemState state)
        {
            _netQuere = SystemAPI.QueryBuilder().WithAll<NetworkObjectIdentity, GraphPrefabIndex, GraphPrefabPrepared>().Build();
            state.RequireForUpdate(_netQuere);
        }

        public void OnUpdate(ref SystemState state)
        {
            // Both arrays come from the same query with no change between the two calls, so index
            // i in each refers to the same entity; copying them out keeps the structural changes
            // in the loop from disturbing iteration.
            using var netObjectIdentities = _netQuere.ToComponentDataArray<NetworkObjectIdentity>(Allocator.Temp);
            using var netObjectIdentityEntities = _netQuere.ToEntityArray(Allocator.Temp);
            for(var i = 0; i < netObjectIdentities.Length; i++)
            {
                var netObjectIdentityEntity = netObjectIdentityEntities[i];
                var identity = netObjectIdentities[i];

                // The index is read here because it is removed at the end of this iteration.
                var uniqueNameId = state.EntityManager.GetComponentData<GraphPrefabIndex>(netObjectIdentityEntity).Value;
                // The same name is given to the ghost prefab and to the server's request entity.
                var uniqueName = GraphPrefabName.Create(identity.UniqueName, uniqueNameId);
                // A collider without PhysicsVelocity is a static body; it is set to belong to bits
                // 1 and 2 (0b110) and to collide with bits 0 through 3 (0b1111), with group index
                // 0 leaving the decision to those masks.
                if (state.EntityManager.HasComponent<PhysicsCollider>(netObjectIdentityEntity)
                    && !state.EntityManager.HasComponent<PhysicsVelocity>(netObjectIdentityEntity))
                {
                    var collAspect = state.EntityManager.GetAspect<ColliderAspect>(netObjectIdentityEntity);
                    var collisionFilter = new CollisionFilter
                    {
                        BelongsTo = 0b110,
                        CollidesWith = 0b1111,
                        GroupIndex = 0
                    };
                    collAspect.SetCollisionFilter(collisionFilter);
                }
                
                // Any ghost type other than the two listed falls back to Interpolated, and the
                // conversion below restricts SupportedGhostModes to this one mode.
                GhostMode ghostMode = identity.GhostType switch
                {
                    GhostType.Interpolated => GhostMode.Interpolated,
                    GhostType.Predicted => GhostMode.Predicted,
                    _ => GhostMode.Interpolated
                };
                
                // Bodies with velocity end up in physics world index 0 either way: a missing
                // PhysicsWorldIndex is added with the default value 0, a nonzero one is reset, and
                // one already at 0 is left untouched, avoiding a needless shared-component change.
                if (state.EntityManager.HasComponent<PhysicsVelocity>(netObjectIdentityEntity))
                {
                    if (!state.EntityManager.HasComponent<PhysicsWorldIndex>(netObjectIdentityEntity))
                    {
                        state.EntityManager.AddSharedComponent(netObjectIdentityEntity, new PhysicsWorldIndex());
                    }
                    else
                    {
                        var sharedPhysicsWorldIndex = state.EntityManager.GetSharedComponent<PhysicsWorldIndex>(netObjectIdentityEntity);
                        if (sharedPhysicsWorldIndex.Value != 0)
                        {
                            state.EntityManager.SetSharedComponent(netObjectIdentityEntity, new PhysicsWorldIndex());
                        }
                    }
                }
                
                //Creating ghost prefab variant for network play
                GhostPrefabCreation.ConvertToGhostPrefab(state.EntityManager, netObjectIdentityEntity, new GhostPrefabCreation.Config
                {
                    Importance = 10,
                    DefaultGhostMode = ghostMode,
                    SupportedGhostModes = ghostMode == GhostMode.Predicted ? GhostModeMask.Predicted : GhostModeMask.Interpolated,
                    Name = uniqueName,
                    OptimizationMode = GhostOptimizationMode.Dynamic
                });
                //creating ghost request for server only (to replicate objects on clients)
                if (state.WorldUnmanaged.IsServer())
                {
                    // Only the server creates this request, pairing the ghost prefab with its
                    // name; clients keep just the converted prefab.
                    var netObjectRequestEntity = state.EntityManager.CreateEntity();
                    state.EntityManager.AddComponentData(netObjectRequestEntity, new NetObjectRequest
                    {
                        NetPrefab = netObjectIdentityEntity,
                        UniqName = uniqueName
                    });
                }
                
                // Dropping NetworkObjectIdentity and GraphPrefabPrepared takes the entity out of
                // this system's query.
                state.EntityManager.RemoveComponent<NetworkObjectIdentity>(netObjectIdentityEntity);
                state.EntityManager.RemoveComponent<GraphPrefabPrepared>(netObjectIdentityEntity);
                // Removing GraphPrefabIndex also matters to GraphPrefabPreparationSystem: with
                // GraphPrefabPrepared gone, a prefab still holding Overrides would otherwise match
                // its pending query again and be prepared a second time.
                state.EntityManager.RemoveComponent<GraphPrefabIndex>(netObjectIdentityEntity);
            }
        }
    }
}
