/*
 * On the server, turns each received entry-game RPC into a spawned player and character for the
 * sending connection. Both entities come from prefabs held in the PlayerPrefab singleton. The
 * character is placed at the respawn point and held with SpawnHold. Both are owned by the
 * connection's NetworkId and linked to the connection entity. The connection is then marked in
 * game and the request entity is destroyed. All changes go through a command buffer played back at
 * the end of initialization.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using DORVILIN.Core.Components;

namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    internal partial struct EntryGameRequestServerSystem : ISystem
    {
        /// <summary>
        /// Read-only lookup. It is refreshed at the start of each update before it is indexed by
        /// connection entity.
        /// </summary>
        ComponentLookup<NetworkId> _networkIdLookup;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system runs only while received EntryGameRequest RPCs exist and both the
            // PlayerPrefab and SceneLoaded singletons are present.
            var requestQueryBuilder = new EntityQueryBuilder(Allocator.Temp).WithAll<EntryGameRequest>().WithAll<ReceiveRpcCommandRequest>();
            state.RequireForUpdate(state.GetEntityQuery(ref requestQueryBuilder));
            state.RequireForUpdate<PlayerPrefab>();
            state.RequireForUpdate<SceneLoaded>();
            _networkIdLookup = state.GetComponentLookup<NetworkId>(true);
        }

        public void OnUpdate(ref SystemState state)
        {
            // Structural changes are deferred, so the instantiated entities below are
            // command-buffer placeholders that are valid only in later calls on this same buffer.
            var ecb = SystemAPI.GetSingletonRW<EndInitializationEntityCommandBufferSystem.Singleton>().ValueRW.CreateCommandBuffer(state.WorldUnmanaged);
            _networkIdLookup.Update(ref state);

            var playerPrefab = SystemAPI.GetSingleton<PlayerPrefab>();
            state.EntityManager.GetName(playerPrefab.Player, out var prefabName);
            var worldName = state.WorldUnmanaged.Name;

            foreach (var (reqSrc, request, reqEntity) in SystemAPI.Query<RefRO<ReceiveRpcCommandRequest>, RefRO<EntryGameRequest>>().WithEntityAccess())
            {
                var playerEntity = ecb.Instantiate(playerPrefab.Player);
                var characterEntity = ecb.Instantiate(playerPrefab.Character);
                // The prefab's own transform is the base. If there is no respawn point, only the
                // position is reset to zero, and the prefab's rotation and scale are kept.
                if (SystemAPI.HasComponent<LocalTransform>(playerPrefab.Character))
                {
                    var transform = SystemAPI.GetComponent<LocalTransform>(playerPrefab.Character);

                    if (SystemAPI.TryGetSingleton<RespawnPoint>(out var respawnPoint))
                    {
                        transform.Position = respawnPoint.Position;
                        transform.Rotation = respawnPoint.Rotation;
                    }
                    else
                    {
                        transform.Position = float3.zero;
                    }

                    ecb.SetComponent(characterEntity, transform);
                }

                ecb.SetComponentEnabled<SpawnHold>(characterEntity, true);
                Debug.LogError("Server get connection!");

                // Linking both entities to the connection entity means destroying that connection
                // also destroys its player and character.
                ecb.AppendToBuffer(reqSrc.ValueRO.SourceConnection, new LinkedEntityGroup { Value = playerEntity });
                ecb.AppendToBuffer(reqSrc.ValueRO.SourceConnection, new LinkedEntityGroup { Value = characterEntity });
                // This reads the connection's NetworkId immediately, not through the buffer.
                var networkId = _networkIdLookup[reqSrc.ValueRO.SourceConnection].Value;
                ecb.SetComponent(playerEntity, new GhostOwner
                {
                    NetworkId = networkId
                });
                ecb.SetComponent(characterEntity, new GhostOwner
                {
                    NetworkId = networkId
                });
                ecb.SetComponent(playerEntity, new FirstPersonPlayer
                {
                    ControlledCharacter = characterEntity,
                    UserName = request.ValueRO.UserName,
                    CustomizationColor = request.ValueRO.CustomizationColor
                });

                ecb.AddComponent<NetworkStreamInGame>(reqSrc.ValueRO.SourceConnection);
                // Removing the request entity stops it from spawning another player on the next
                // update.
                ecb.DestroyEntity(reqEntity);
                Debug.Log($"'{worldName}' setting connection '{networkId}' to in game, spawning a Ghost '{prefabName}' for them!");
            }
        }
    }
}
