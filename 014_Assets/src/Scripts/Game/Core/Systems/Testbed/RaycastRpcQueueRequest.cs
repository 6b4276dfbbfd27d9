/*
 * Field-less tag component; its presence on an entity is all that ECS queries test for.
 */
using Unity.Entities;

namespace DORVILIN.NetCode
{
    public struct RaycastRpcQueueRequest : IComponentData { }
}
