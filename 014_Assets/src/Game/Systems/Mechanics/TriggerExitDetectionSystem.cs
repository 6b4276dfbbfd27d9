using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;

namespace DORVILIN.Systems
{
    /// <summary>
    /// After <see cref="TriggerEnterSystem"/> has recorded this step's overlaps,
    /// marks any <see cref="TriggerEventsBuffer"/> entry <i>not</i> refreshed this
    /// step (<c>SeenStep != Step</c>) as <see cref="TriggerEventType.Exit"/>.
    /// Entries are reset to <see cref="TriggerEventType.Enter"/> the next time
    /// their pair re-seeds, so each step's buffer is self-describing.
    /// </summary>
    [BurstCompile]
    [DisableAutoCreation]
    internal partial struct TriggerExitDetectionSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Parallel scheduling works because each Execute touches only its own entity's buffer.
            state.Dependency = new DetectExitsJob().ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        private partial struct DetectExitsJob : IJobEntity
        {
            private void Execute(in TriggerState state, DynamicBuffer<TriggerEventsBuffer> events)
            {
                for (int i = 0; i < events.Length; i++)
                {
                    var entry = events[i];
                    // Entries refreshed this step keep the Enter or StayEnter type set by
                    // TriggerEnterSystem.
                    if (entry.SeenStep == state.Step) continue;
                    // Reapplied on every step the pair stays unseen, so the entry reads Exit until
                    // it overlaps again.
                    entry.EventType = TriggerEventType.Exit;
                    events[i] = entry;
                }
            }
        }
    }
}
