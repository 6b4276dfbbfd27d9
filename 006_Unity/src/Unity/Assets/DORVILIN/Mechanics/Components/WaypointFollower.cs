/*
 * Enableable ECS component data holding a movement speed, a reached-distance value and a
 * ShoodStopOnEnd flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct]
    public struct WaypointFollower : IComponentData, IEnableableComponent, ITransformMotionComponent
    {
        public float MovementSpeed;
        public float WaypointReachedDistance;
        public bool ShoodStopOnEnd; 
    }
}
