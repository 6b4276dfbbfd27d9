/*
 * Each update, for every entity that has overrides storage and a non-empty buffer of queued action
 * override events, runs the graph runtime on that batch against the shared code-craft data, then
 * clears the buffer. Structural changes go through a begin-simulation command buffer, and a non-Ok
 * result is only logged.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Burst;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile, DisableAutoCreation]
    public partial struct OverrideComponentsSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The update is skipped unless all three component types exist, which the singleton
            // reads below rely on.
            state.RequireForUpdate<Overrides>();
            state.RequireForUpdate<ActionOverrideEvent>();
            state.RequireForUpdate<CodeCraftDataAsset>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var codeCraftMap = SystemAPI.GetSingleton<CodeCraftDataAsset>();
            // Returning here leaves every event buffer untouched, so queued events wait for a
            // later frame.
            if (!codeCraftMap.Storage.IsCreated || !ComponentCodecs.IsReady) return;

            // Commands recorded here are played back later by that system, not during this loop.
            var commandBuffer = SystemAPI.GetSingleton<BeginSimulationEntityCommandBufferSystem.Singleton>().CreateCommandBuffer(state.WorldUnmanaged);

            foreach (var (overrides, eventBuffer, applier) in SystemAPI.Query<Overrides, DynamicBuffer<ActionOverrideEvent>>().WithEntityAccess())
            {
                if (!overrides.ComponentsStorage.IsCreated || eventBuffer.IsEmpty) continue;
                ref var storage = ref overrides.ComponentsStorage.Value;
                var result = GraphRuntime.RunInstance(state.EntityManager, applier, applier, ref storage, ref codeCraftMap.Storage.Value.AllDatas, eventBuffer.AsNativeArray(), false, ref commandBuffer, DORVILINComponentWorld.Server);
                if (result != CodecResult.Ok)
                    Debug.LogError($"Graph event batch on {applier} failed: {result}.");
                // The buffer is cleared even after a failed result, so a failed batch is dropped
                // rather than retried.
                eventBuffer.Clear();
            }
        }
    }
}
