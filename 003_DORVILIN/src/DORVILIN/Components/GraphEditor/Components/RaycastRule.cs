/*
 * Defines buffer elements that attach rules to an entity. TriggerGraphRule pairs an ActionType and
 * source ID with a required player count and teleport destination, and CursorTriggerRule pairs
 * them with a mode and distance.
 */
using Unity.Entities;
using Unity.Mathematics;
using DORVILIN.Core.Components;


namespace DORVILIN.Core.Components
{
    [DORVILINSerializableStruct]
    public struct TriggerGraphRule : IBufferElementData
    {
        public ActionType Event;
        public int SourceInstanceId;
        public uint RequiredPlayers;
        public bool Teleport;
        public float3 Destination;
    }

    public enum CursorTriggerMode : byte
    {
        /// <summary>
        /// Server is 0, so a zero-initialized CursorTriggerRule defaults to Server mode.
        /// </summary>
        Server = 0,

        Client = 1,
    }

    [DORVILINSerializableStruct(World = DORVILINComponentWorld.Both)]
    public struct CursorTriggerRule : IBufferElementData
    {
        public ActionType Event;
        public CursorTriggerMode Mode;
        public int SourceInstanceId;
        public float Distance;
    }
}
