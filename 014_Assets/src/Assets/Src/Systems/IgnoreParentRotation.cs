/*
 * An empty ECS tag component; only its presence on an entity carries meaning.
 */
using Unity.Entities;

namespace DORVILIN.Components
{
    public struct IgnoreParentRotation : IComponentData { }
}
