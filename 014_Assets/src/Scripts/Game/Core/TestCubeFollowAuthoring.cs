/*
 * Bakes its GameObject into an entity with dynamic transform usage carrying a default TestFollower
 * component.
 */
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Test
{
	public class TestCubeFollowAuthoring : MonoBehaviour
	{
		public class Baker : Baker<TestCubeFollowAuthoring>
		{
			public override void Bake(TestCubeFollowAuthoring authoring)
			{
				var entity = GetEntity(TransformUsageFlags.Dynamic);

				AddComponent<TestFollower>(entity);
			}
		}
	}
}
