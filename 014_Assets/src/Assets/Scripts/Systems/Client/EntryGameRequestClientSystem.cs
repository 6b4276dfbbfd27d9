/*
 * Once the client has a player prefab, user info, a loaded scene and a network id, this sends the
 * server an entry request for each connection not yet in game. The request carries the user name
 * and customization color, and the connection is then marked in game.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    partial struct EntryGameRequestClientSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PlayerPrefab>();
            state.RequireForUpdate<UserInfo>();
            state.RequireForUpdate<SceneLoaded>();
            state.RequireForUpdate<NetworkId>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var userInfo = SystemAPI.GetSingleton<UserInfo>();
            var ecb = new EntityCommandBuffer(Allocator.Temp);
            // Adding NetworkStreamInGame below removes the connection from this query, so each
            // connection sends its request only once.
            foreach (var (id, connection) in SystemAPI.Query<RefRO<NetworkId>>().WithNone<NetworkStreamInGame>().WithEntityAccess())
            {
                ecb.AddComponent<NetworkStreamInGame>(connection);
                var request = ecb.CreateEntity();
                ecb.AddComponent(request, new EntryGameRequest { UserName = userInfo.userName, CustomizationColor = userInfo.userCustomizationColor });
                ecb.AddComponent(request, new SendRpcCommandRequest { TargetConnection = connection });
            }
            // Commands are queued and played back after the loop because structural changes cannot
            // happen while a query is being iterated.
            ecb.Playback(state.EntityManager);
        }
    }
}
