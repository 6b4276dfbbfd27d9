/*
 * An empty ECS tag component; its presence on an entity is its data.
 */
using Unity.Entities;

public struct TimerGen : IComponentData { }
