/*
 * Field-less tag component that marks an entity so ECS queries can select it.
 */
using Unity.Entities;

namespace DORVILIN.Test
{
	public struct TestFollower : IComponentData { }
}
