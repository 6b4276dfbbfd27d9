/*
 * An empty ECS tag component whose presence alone marks the entity.
 */
using Unity.Entities;

public struct MainEntityCamera : IComponentData { }
