using DORVILIN.Collections;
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
    }
}
