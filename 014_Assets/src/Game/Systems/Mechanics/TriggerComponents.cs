/*
 * Components for tracking trigger contacts: a step counter per entity, and a buffer of other
 * entities with the step each was last seen and its event kind.
 */
using Unity.Entities;

namespace DORVILIN.Components
{
    public enum TriggerEventType : byte
    {
        Enter = 0,
        Stay = 1,
        Exit = 2,
        Entered = Enter,
        StayEnter = Stay,
        Exited = Exit,
    }

    public struct TriggerState : IComponentData
    {
        public uint Step;
    }

    public struct TriggerEventsBuffer : IBufferElementData
    {
        public Entity OtherEntity;
        public uint SeenStep;
        public TriggerEventType EventType;
    }
}
