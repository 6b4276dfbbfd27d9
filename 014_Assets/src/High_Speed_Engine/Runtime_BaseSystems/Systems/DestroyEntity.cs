/*
 * An empty ECS tag component; only its presence on an entity is meaningful.
 */
using Unity.Entities;

namespace DORVILIN.Core.Components
{
    public struct DestroyEntity : IComponentData { }
}
