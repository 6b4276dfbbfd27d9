/*
 * Bakes the material and texture lists, with the switchByTex choice, into a managed
 * MaterialChanger on a renderable entity.
 */
using DORVILIN.Mechanics.Components;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Mechanics.Authorings
{
	/// <summary>Materials or textures a graph's material switch counter selects from (1-based).</summary>
	public class TableSwitcherAuthoring : MonoBehaviour
	{
		public Material[] materials;
		public Texture2D[] texSwitches;
		public bool switchByTex;

		class Baker : Baker<TableSwitcherAuthoring>
		{
			public override void Bake(TableSwitcherAuthoring authoring)
			{
				// Null arrays become empty ones, so the baked component never holds null lists.
				AddComponentObject(GetEntity(TransformUsageFlags.Renderable), new MaterialChanger
				{
					materials = authoring.materials ?? new Material[0],
					texSwitches = authoring.texSwitches ?? new Texture2D[0],
					switchByTex = authoring.switchByTex
				});
			}
		}
	}
}
