/*
 * Turns NetObjectRequest entities on the server into instances of the requested prefab. When the
 * prefab has Overrides, its graph data is first checked against the CodeCraftDataAsset singleton
 * with ValidateSpawn and then run on the new instance with RunInstance. The system copies the
 * prefab's LocalTransform to the instance and names it. All structural changes are recorded in the
 * end-of-simulation command buffer, so they take effect only when that buffer plays back.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    internal partial struct NetObjRequestServerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<NetObjectRequest>();
        }

        public void OnUpdate(ref SystemState state)
        {
            RefRW<EndSimulationEntityCommandBufferSystem.Singleton> ecbSingleton =
                SystemAPI.GetSingletonRW<EndSimulationEntityCommandBufferSystem.Singleton>();
            // One buffer per update carries the instantiation, the graph's commands, the component
            // set, the name and the request destruction, all in recording order.
            EntityCommandBuffer ecb = ecbSingleton.ValueRW.CreateCommandBuffer(state.WorldUnmanaged);
            foreach (var (netobjRequest, request) in SystemAPI.Query<RefRO<NetObjectRequest>>().WithEntityAccess())
            {
                bool hasOverrides = state.EntityManager.HasComponent<Overrides>(netobjRequest.ValueRO.NetPrefab);
                // Without Overrides a default value is built, but it is only read in the branches
                // guarded by hasOverrides.
                Overrides overrides = hasOverrides
                    ? state.EntityManager.GetComponentData<Overrides>(netobjRequest.ValueRO.NetPrefab)
                    : new Overrides();

                CodeCraftDataAsset codeCraftDataAsset = default;
                if (hasOverrides)
                {
                    // If the storage or the data asset is not available yet, the request is
                    // skipped without being destroyed, so it is tried again on a later update.
                    if (!overrides.ComponentsStorage.IsCreated ||
                        !SystemAPI.TryGetSingleton(out codeCraftDataAsset) ||
                        !codeCraftDataAsset.Storage.IsCreated)
                        continue;

                    CodecResult validateResult = GraphRuntime.ValidateSpawn(state.EntityManager,
                        netobjRequest.ValueRO.NetPrefab,
                        ref overrides.ComponentsStorage.Value,
                        ref codeCraftDataAsset.Storage.Value.AllDatas,
                        DORVILINComponentWorld.Server);
                    if (validateResult != CodecResult.Success)
                    {
                        Debug.LogError(
                            $"Cannot initialize graph prefab {netobjRequest.ValueRO.UniqName}: {validateResult}.");
                        // A failed validation consumes the request, so a bad prefab is logged once
                        // per request and never spawned.
                        ecb.DestroyEntity(request);
                        continue;
                    }
                }

                // netObj is a deferred entity that becomes real only at playback. That is why
                // RunInstance receives the same buffer by ref and records its work there.
                Entity netObj = ecb.Instantiate(netobjRequest.ValueRO.NetPrefab);
                if (hasOverrides)
                {
                    GraphRuntime.RunInstance(state.EntityManager,
                        netobjRequest.ValueRO.NetPrefab,
                        netObj,
                        ref overrides.ComponentsStorage.Value,
                        ref codeCraftDataAsset.Storage.Value.AllDatas,
                        default,
                        true,
                        ref ecb,
                        DORVILINComponentWorld.Server);
                }

                // This read requires the prefab to have LocalTransform. The prefab's own transform
                // becomes the spawn transform.
                LocalTransform transform = state.EntityManager.GetComponentData<LocalTransform>(netobjRequest.ValueRO.NetPrefab);
                ecb.SetComponent<LocalTransform>(netObj, transform);
                ecb.SetName(netObj, $"1{netobjRequest.ValueRO.UniqName}");
                ecb.DestroyEntity(request);
            }
        }
    }
}
