using DORVILIN.Core.Components;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Mechanics.Authorings
{
	/// <summary>Where players (re)appear in the room: this object's position and rotation.</summary>
	public class RespawnPointAuthoring : MonoBehaviour
	{
		class Baker : Baker<RespawnPointAuthoring>
		{
			public override void Bake(RespawnPointAuthoring authoring)
			{
				AddComponent(GetEntity(TransformUsageFlags.None), new RespawnPoint
				{
					Position = authoring.transform.position,
					Rotation = authoring.transform.rotation
				});
			}
		}
	}
}
