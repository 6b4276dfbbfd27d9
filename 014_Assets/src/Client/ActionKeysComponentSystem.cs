/*
 * Each update takes the pending input override events from a singleton buffer and routes them to
 * entities. It copies them into a job-owned array and schedules a parallel entity job. For every
 * simulated entity with an EventedObjectElement buffer, that job appends to the entity's
 * ActionOverrideEvent buffer the original event of each pending event whose InstanceID matches one
 * of its elements. The singleton buffer is then cleared, so an event is routed only on the update
 * that finds it.
 */
using DORVILIN.Core.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.NetCode;
using UnityEngine;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct ActionKeysComponentSystem : ISystem
    {
        public void OnCreate( ref SystemState state )
        {
            state.RequireForUpdate<ActionOverrideEventForInput>();
        }

        [BurstCompile]
        public void OnUpdate( ref SystemState state )
        {
            SystemAPI.GetSingleton<NetworkTime>();

            if(SystemAPI.HasSingleton<ActionOverrideEventForInput>() == false)
                return;

            var overridesBuff = SystemAPI.GetSingletonBuffer<ActionOverrideEventForInput>( false );

            // With no pending events, no job is scheduled and nothing is allocated.
            if(overridesBuff.Length == 0)
                return;

            state.Dependency = new LogicObjectProccesorJob
            {
                overrideBuffLookup = SystemAPI.GetBufferLookup<ActionOverrideEvent>( false ),
                overrideEvents = overridesBuff.ToNativeArray( Allocator.TempJob )
            }.ScheduleParallel( state.Dependency );

            // The job reads its own array, copied just above, so clearing here does not empty its
            // input; without clearing, the same events would be added again next update.
            overridesBuff.Clear();
        }

        [BurstCompile]
        [WithAll( typeof( Simulate ) )]
        private partial struct LogicObjectProccesorJob : IJobEntity
        {
            /// <summary>
            /// Each Execute writes only to its own entity's buffer, which is what lets parallel
            /// writes through the lookup go ahead.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public BufferLookup<ActionOverrideEvent> overrideBuffLookup;

            [ReadOnly]
            [DeallocateOnJobCompletion]
            public NativeArray<ActionOverrideEventForInput> overrideEvents;

            private void Execute( Entity entity, in DynamicBuffer<EventedObjectElement> objectElements )
            {
                foreach(var element in objectElements)
                {
                    foreach(var overrideEvent in overrideEvents)
                    {
                        if(element.InstanceID == overrideEvent.InstanceID)
                        {
                            // Every element and event pair is checked: elements with IDs 5 and 7
                            // against events with IDs 7, 7 and 9 add two events.
                            overrideBuffLookup[entity].Add( overrideEvent.GetOriginalEvent() );
                        }
                    }
                }
            }
        }

        [BurstCompile]
        private struct OverrideEventCopyJob : IJobParallelFor
        {
            [ReadOnly]
            public Entity OverridesStorageEntity;
            [ReadOnly]
            public BufferLookup<ActionOverrideEventForInput> MainEvents;
            [NativeDisableParallelForRestriction]
            public BufferLookup<ActionOverrideEventCopy> CopyEvents;

            public void Execute( int index )
            {
                var eventsInput = MainEvents[OverridesStorageEntity];
                var events = CopyEvents[OverridesStorageEntity];

                // Index must be below the copy buffer's length; each input's copy is appended
                // unless it equals this one entry, so with A stored and inputs A and B only B is
                // added.
                var copy = events[index];

                foreach(var evt in eventsInput)
                {
                    var evtCopy = evt.GetCopyEvent();
                    if(!evtCopy.Equals( copy ))
                    {
                        events.Add( evtCopy );
                    }
                }
            }
        }
    }
}
