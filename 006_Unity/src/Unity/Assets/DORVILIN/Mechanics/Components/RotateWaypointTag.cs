/*
 * Enableable, transform-driven rotate-waypoint tag, serialised with StateOnly set.
 */
using Unity.Entities;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct(StateOnly = true)]
    public struct RotateWaypointTag : IComponentData, IEnableableComponent, ITransformMotionComponent { }
}
