/*
 * An empty ECS tag component; only its presence on an entity matters.
 */
using Unity.Entities;

public struct MeshRenderData : IComponentData { }
