using System;
using System.Collections.Generic;

/// <summary>
/// Serializable snapshot of a prefab: a flat node tree whose children reference their parent by index.
/// The root transform itself is not stored — each node only carries its parent link + local
/// transform + payload.
/// </summary>
[Serializable]
public class PrefabNodeDto
{
	/// Index into the enclosing <see cref="PrefabDefDto.nodes"/>, or -1 for "parent is the prefab root".
	public int parent = -1;
	/// <summary>
	/// Stored as the int value of PrefabNodeKind; PrefabInstantiator casts it back, and a value it
	/// has no case for becomes an empty group.
	/// </summary>
	public int kind; // PrefabNodeKind
	public string name;
	// Local transform relative to the parent node (so the same prefab can be instanced at any pose).
	public float px;
	public float py;
	public float pz;
	/// <summary>
	/// Euler angles in degrees, turned back into a rotation with Quaternion.Euler when the node is
	/// instantiated.
	/// </summary>
	public float rx;
	public float ry;
	public float rz;
	/// <summary>
	/// Scale defaults to 1, so a node whose scale is never set keeps unit size.
	/// </summary>
	public float sx = 1f;
	public float sy = 1f;
	public float sz = 1f;
	// Primitive payload (Kind == Primitive) — the primitive type as int.
	public int prim = -1;
	// Asset payload (Kind == Model) — references a ProjectLibrary asset by id. Missing → placeholder node.
	public string assetId;
	// Light payload (Kind == Light).
	public SceneSerializer.LightDto light;
	// Per-node material overrides (Kind == Primitive | Model). Same shape as top-level SceneSerializer
	// ObjectDtos carry, so PrefabInstantiator can re-attach overrides without further plumbing.
	public List<SceneSerializer.OverrideDto> overrides = new List<SceneSerializer.OverrideDto>();
	// Component names carried with the node.
	public List<string> components = new List<string>();
}

[Serializable]
public class PrefabDefDto
{
	/// <summary>
	/// Format version of the def; starts at 1.
	/// </summary>
	public int version = 1;
	public string name;
	/// <summary>
	/// Order matters: PrefabNodeDto.parent is an index into this list, so reordering or removing
	/// nodes breaks parent links.
	/// </summary>
	public List<PrefabNodeDto> nodes = new List<PrefabNodeDto>();
}

public static class PrefabDefBuilder
{
	/// Snapshots the selection into a prefab def. Every object becomes a node under the prefab root,
	/// positioned relative to the centroid of the selection; objects that are neither models nor lights
	/// are left out. Returns the def; counts the model objects skipped because they had neither a
	/// primitive type nor a linked asset.
	public static PrefabDefDto Build(IList<SceneObject> objects, string name, out int skippedUnlinked)
	{
		// Set before the early return so the out parameter is assigned on every path.
		skippedUnlinked = 0;
		var def = new PrefabDefDto { name = name };
		// A null or empty selection yields a named def with no nodes.
		if (objects == null || objects.Count == 0) return def;

		var rootPos = UnityEngine.Vector3.zero;
		int counted = 0;
		for (int i = 0; i < objects.Count; i++)
		{
			if (objects[i] == null || objects[i].Root == null) continue;
			rootPos += objects[i].Root.transform.position;
			counted++;
		}
		// Only non-null objects with a root are averaged; with none counted the centre stays at
		// the origin. Example: roots at x=0 and x=4 give a centre of 2, so the nodes are stored at
		// -2 and +2.
		if (counted > 0) rootPos /= counted;

		for (int i = 0; i < objects.Count; i++)
		{
			SceneObject so = objects[i];
			if (so == null || so.Root == null) continue;
			UnityEngine.Transform t = so.Root.transform;
			// The tree is flat: parent -1 hangs every node directly under the prefab root.
			var node = new PrefabNodeDto { parent = -1, name = so.DisplayName };
			UnityEngine.Vector3 p = t.position - rootPos;
			node.px = p.x; node.py = p.y; node.pz = p.z;
			UnityEngine.Vector3 e = t.eulerAngles;
			node.rx = e.x; node.ry = e.y; node.rz = e.z;
			UnityEngine.Vector3 s = t.localScale;
			node.sx = s.x; node.sy = s.y; node.sz = s.z;

			if (so is ModelEntry me)
			{
				if (me.PrimitiveType.HasValue)
				{
					node.kind = (int)PrefabNodeKind.Primitive;
					node.prim = (int)me.PrimitiveType.Value;
				}
				else if (!string.IsNullOrEmpty(me.AssetId))
				{
					node.kind = (int)PrefabNodeKind.Model;
					node.assetId = me.AssetId;
				}
				else
				{
					// The continue skips the Add, so an unlinked model leaves no node at all.
					skippedUnlinked++;
					continue;
				}
				node.overrides = SceneSerializer.OverridesToDtos(me.Overrides);
			}
			else if (so is LightObject lo)
			{
				node.kind = (int)PrefabNodeKind.Light;
				var tmp = new List<UnityEngine.GameObject>();
				tmp.Add(lo.Root);
				List<SceneSerializer.LightDto> dtos = SceneSerializer.LightsToDtos(tmp);
				node.light = dtos.Count > 0 ? dtos[0] : null;
			}
			else continue;

			def.nodes.Add(node);
		}
		return def;
	}
}
