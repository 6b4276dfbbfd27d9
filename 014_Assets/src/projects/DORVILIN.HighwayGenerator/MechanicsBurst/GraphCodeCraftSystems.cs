/*
 * On client simulation worlds, after ghost and predicted simulation, runs each ghost instance's
 * override graph against the shared CodeCraftDataAsset data and feeds it that entity's pending
 * ActionOverrideEvent entries. The buffer is cleared after every run, whether or not the run
 * succeeded. ClientGraphInitialized is added only after a successful run, so addInitializeMarker
 * stays true for an entity until one succeeds. GraphRuntime.RunInstance records its commands into
 * the same command buffer, which is played back once after all instances.
 */
#pragma warning disable 0219
namespace DORVILIN.Systems
{
    using Unity.Collections;
    using Draviro;
    using Unity.Mathematics;
    using Unity.Entities;
    using Unity.Burst;
    using Unity.CharacterController;
    using Unity.Physics;
    using Unity.Rendering;
    using Unity.Scenes;
    using Unity.Transforms;
    using UnityEngine;
    using DORVILIN.Mechanics.Components;
    using DORVILIN.Mechanics.CodeCraft.Networking;
    using DORVILIN.Core.Components;
    using Unity.NetCode;
    using DORVILIN.Serialization.Wire;
    using DORVILIN.Serialization.Wire.Entities;
    using DORVILIN.Serialization.Wire.Generated;

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct ClientGraphRuntimeSystem : ISystem
    {
        /// <summary>
        /// Selects ghost instances with Overrides and a writable event buffer, and also gates the
        /// update.
        /// </summary>
        EntityQuery _instances;

        public void OnCreate(ref SystemState state)
        {
            _instances = state.GetEntityQuery(
                ComponentType.ReadOnly<GhostInstance>(),
                ComponentType.ReadOnly<Overrides>(),
                ComponentType.ReadWrite<ActionOverrideEvent>());
            state.RequireForUpdate(_instances);
            state.RequireForUpdate<CodeCraftDataAsset>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var graphAsset = SystemAPI.GetSingleton<CodeCraftDataAsset>();
            // Until the asset blob is built and the codecs are ready, the frame is skipped and
            // queued events stay in their buffers.
            if (!graphAsset.Storage.IsCreated || !ComponentCodecs.IsReady)
                return;

            // Pending jobs are completed because the loop reads and writes components directly on
            // the main thread.
            state.Dependency.Complete();

            var instances = _instances.ToEntityArray(Allocator.Temp);
            // Structural changes are deferred to this buffer so the dynamic buffers and components
            // read inside the loop stay valid.
            var ecb       = new EntityCommandBuffer(Allocator.Temp);
            var em        = state.EntityManager;

            foreach (var entity in instances)
            {
                var overrides = em.GetComponentData<Overrides>(entity);
                // An instance whose overrides blob is not built is skipped, and its events are
                // kept for a later frame.
                if (!overrides.ComponentsStorage.IsCreated)
                    continue;

                bool addInitializeMarker = !em.HasComponent<ClientGraphInitialized>(entity);
                var events               = em.GetBuffer<ActionOverrideEvent>(entity);
                var status = GraphRuntime.RunInstance(
                    em, entity, entity,
                    ref overrides.ComponentsStorage.Value,
                    ref graphAsset.Storage.Value.AllDatas,
                    events.AsNativeArray(),
                    addInitializeMarker,
                    ref ecb,
                    DORVILINComponentWorld.Client);
                // Clearing happens before the status check, so the events of a failed run are
                // dropped, not retried.
                events.Clear();

                if (status != CodecResult.Success)
                {
                    Debug.LogError($"Client graph batch on {entity} failed: {status}.");
                    continue;
                }

                // A failed entity gets no marker, so its next run again asks for initialization.
                if (addInitializeMarker)
                    ecb.AddComponent<ClientGraphInitialized>(entity);
            }

            // Plays back the markers and any commands from GraphRuntime.RunInstance, then frees
            // both temporary allocations.
            ecb.Playback(em);
            ecb.Dispose();
            instances.Dispose();
        }
    }
}
