/*
 * Enableable ECS component whose four fields are all GhostFields. GhostEnabledBit makes Netcode
 * replicate its enabled state along with the values.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    [GhostEnabledBit]
    public struct PhysicsWaypointFollower : IComponentData, IEnableableComponent, IPhysicsMotionComponent
    {
        [GhostField] public float Speed;
        [GhostField] public float ReachedDistance;
        [GhostField] public bool Loop;
        /// <summary>
        /// Plain int as stored; nothing in this struct bounds it against a buffer length.
        /// </summary>
        [GhostField] public int Index;
    }
}
