/*
 * Keeps, for each entity with TriggerGraphRule, a lasting list of the other entities that overlap
 * it, each stamped with the physics step it was last seen. On the main thread, OnUpdate first adds
 * any missing TriggerState or buffer. It then increments every step counter and schedules a job
 * over the simulation's trigger events. That job writes into the buffers through lookups. The step
 * must advance before the job runs so that SeenStep can tell this step's overlaps from earlier
 * ones.
 */
using DORVILIN.Components;
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Systems;
using TriggerEventsBuffer = DORVILIN.Components.TriggerEventsBuffer;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Adds <see cref="TriggerState"/> + an empty <see cref="TriggerEventsBuffer"/>
    /// to trigger-zone entities; each physics step bumps <c>TriggerState.Step</c>
    /// and records the <i>other</i> entities overlapping the zone. New entries and
    /// entries that had exited are tagged
    /// <see cref="DORVILIN.Components.TriggerEventType.Enter"/>. The buffer persists
    /// across steps (overwrite, never clear).
    /// </summary>
    [BurstCompile]
    [DisableAutoCreation]
    internal partial struct TriggerEnterSystem : ISystem
    {
        /// <summary>
        /// Matches zones that have TriggerGraphRule but no TriggerState yet; once OnUpdate adds the
        /// component, those entities drop out of the query.
        /// </summary>
        private EntityQuery _withoutState;
        private EntityQuery _withoutBuffer;

        public void OnCreate(ref SystemState state)
        {
            // Holds off updates until the physics simulation singleton exists, because OnUpdate
            // reads it with GetSingleton.
            state.RequireForUpdate<SimulationSingleton>();
            _withoutState = state.GetEntityQuery(
                typeof(TriggerGraphRule),
                ComponentType.Exclude<TriggerState>());
            _withoutBuffer = state.GetEntityQuery(
                typeof(TriggerGraphRule),
                ComponentType.Exclude<TriggerEventsBuffer>());
        }

        public void OnUpdate(ref SystemState state)
        {
            if (!_withoutState.IsEmptyIgnoreFilter)
                state.EntityManager.AddComponent<TriggerState>(_withoutState);

            if (!_withoutBuffer.IsEmptyIgnoreFilter)
                state.EntityManager.AddComponent(_withoutBuffer,
                    ComponentType.ReadWrite<TriggerEventsBuffer>());

            // Runs before the job is scheduled, so if Step goes from 4 to 5, refreshed entries get
            // SeenStep 5 and untouched ones stay at 4.
            foreach (var spot in SystemAPI.Query<RefRW<TriggerState>>())
                spot.ValueRW.Step++;

            state.Dependency = new TriggerEventsJob
            {
                States = SystemAPI.GetComponentLookup<TriggerState>(true),
                Events = SystemAPI.GetBufferLookup<TriggerEventsBuffer>(),
            }.Schedule(SystemAPI.GetSingleton<SimulationSingleton>(), state.Dependency);
        }

        [BurstCompile]
        private struct TriggerEventsJob : ITriggerEventsJob
        {
            /// <summary>
            /// Read-only because the job only reads Step; only the buffers are written.
            /// </summary>
            [ReadOnly] public ComponentLookup<TriggerState> States;
            public BufferLookup<TriggerEventsBuffer> Events;

            public void Execute(TriggerEvent triggerEvent)
            {
                // A trigger event does not say which side is the zone, so both orders are tried.
                // If two zones overlap, each records the other.
                Track(triggerEvent.EntityA, triggerEvent.EntityB);
                Track(triggerEvent.EntityB, triggerEvent.EntityA);
            }

            private void Track(Entity zone, Entity other)
            {
                // Entities without both a TriggerState and a buffer are not zones and are ignored.
                if (!States.HasComponent(zone) || !Events.HasBuffer(zone)) return;

                var step = States[zone].Step;
                var events = Events[zone];
                for (int i = 0; i < events.Length; i++)
                {
                    var entry = events[i];
                    if (entry.OtherEntity != other) continue;
                    if (entry.SeenStep == step) return; // dedupe: one event per overlapping pair
                    entry.SeenStep = step;
                    // For example, an entry marked Exit in an earlier step turns back into Enter,
                    // while one already Enter or StayEnter becomes StayEnter.
                    entry.EventType = entry.EventType == TriggerEventType.Exit
                        ? TriggerEventType.Enter
                        : TriggerEventType.StayEnter;
                    events[i] = entry; // refresh the existing slot in place
                    return;
                }
                // The first sighting of a pair appends an entry, and this method never removes
                // entries.
                events.Add(new TriggerEventsBuffer
                    {
                        OtherEntity = other,
                        SeenStep = step,
                        EventType = TriggerEventType.Enter,
                    });
            }
        }

    }
}
