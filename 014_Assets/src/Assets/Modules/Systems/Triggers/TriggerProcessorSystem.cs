/*
 * Counts the player trigger events on each trigger entity, fires the matching graph rules into the
 * shared input-event buffer, optionally teleports players, and then ages the event buffer. Entered
 * events become Stay and Exited ones are dropped, so a player still inside keeps counting on later
 * updates.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using DORVILIN.Components;
using DORVILIN.Core.Components;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct TriggerProcessorSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<TriggerEventsBuffer>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            Entity eventEntity;
            // When no such singleton exists, the out value stays Entity.Null and the HasBuffer
            // check in the job fails, so rules still teleport but post no events.
            SystemAPI.TryGetSingletonEntity<ActionOverrideEventForInput>(out eventEntity);
            // Schedule runs the entities one after another on one worker, so writes to other
            // entities' transforms and to the shared event buffer do not overlap.
            new ProcessTriggersJob
            {
                Rules = SystemAPI.GetBufferLookup<TriggerGraphRule>(true),
                Players = SystemAPI.GetComponentLookup<FirstPersonCharacterComponent>(true),
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(),
                GraphEvents = SystemAPI.GetBufferLookup<ActionOverrideEventForInput>(),
                EventEntity = eventEntity
            }.Schedule();
        }

        [BurstCompile]
        private partial struct ProcessTriggersJob : IJobEntity
        {
            [ReadOnly] public BufferLookup<TriggerGraphRule> Rules;
            [ReadOnly] public ComponentLookup<FirstPersonCharacterComponent> Players;
            public ComponentLookup<LocalTransform> Transforms;
            public BufferLookup<ActionOverrideEventForInput> GraphEvents;
            public Entity EventEntity;

            private void Execute(Entity entity, DynamicBuffer<TriggerEventsBuffer> events, in TriggerState state)
            {
                if (Rules.HasBuffer(entity))
                {
                    // playerCount covers Entered and Stay events, enterCount only Entered, and
                    // exitCount only Exited; for example, one Stay, one Entered and one Exited
                    // event give 2, 1 and 1.
                    uint playerCount = 0;
                    uint enterCount = 0;
                    uint exitCount = 0;
                    foreach (var e in events)
                    {
                        if (!Players.HasComponent(e.OtherEntity) || !Transforms.HasComponent(e.OtherEntity)) continue;
                        if (e.EventType == TriggerEventType.Exited) exitCount++;
                        else
                        {
                            playerCount++;
                            if (e.EventType == TriggerEventType.Entered) enterCount++;
                        }
                    }
                    foreach (var rule in Rules[entity])
                    {
                        uint c = rule.Event == ActionType.OnTriggerEnter ? enterCount : rule.Event == ActionType.OnTriggerExit ? exitCount : playerCount;
                        // A RequiredPlayers of zero never fires; with counts 2, 1 and 1, an
                        // OnTriggerStay rule needing 2 fires but an OnTriggerEnter rule needing 2
                        // does not.
                        if (c >= rule.RequiredPlayers && rule.RequiredPlayers != 0)
                        {
                            if (GraphEvents.HasBuffer(EventEntity))
                                GraphEvents[EventEntity].Add(new ActionOverrideEventForInput(rule.Event, 0, rule.SourceInstanceId));
                            if (rule.Teleport)
                                foreach (var e in events)
                                {
                                    // Selects the players the rule is about: any event that is not
                                    // Exited for Stay, Entered for Enter, and Exited for every
                                    // other event kind.
                                    if (rule.Event == ActionType.OnTriggerStay ? e.EventType != TriggerEventType.Exited : rule.Event == ActionType.OnTriggerEnter ? e.EventType == TriggerEventType.Entered : e.EventType == TriggerEventType.Exited)
                                    {
                                        if (!Players.HasComponent(e.OtherEntity) || !Transforms.HasComponent(e.OtherEntity)) continue;
                                        var t = Transforms[e.OtherEntity];
                                        t.Position = rule.Destination;
                                        Transforms[e.OtherEntity] = t;
                                    }
                                }
                        }
                    }
                }
                // Walks backwards so that RemoveAt does not shift entries not yet visited; this
                // aging runs even for entities without rules.
                for (int i = events.Length - 1; i >= 0; i--)
                {
                    var e = events[i];
                    if (e.EventType == TriggerEventType.Exited) events.RemoveAt(i);
                    else if (e.EventType == TriggerEventType.Entered)
                    {
                        e.EventType = TriggerEventType.Stay;
                        events[i] = e;
                    }
                }
            }
        }
    }
}
