using UnityEngine;

/// <summary>
/// SceneObject for a prefab instance, referencing the prefab asset it was built from, so the hierarchy
/// panel, selection, gizmo and undo machinery manipulate it through the same path they use for any other
/// authored object.
/// </summary>
public class PrefabEntry : SceneObject
{
	public override SceneObjectKind Kind => SceneObjectKind.Prefab;
	public string PrefabAssetId;

	/// Pivot shift applied to the instance's children while authoring, tracked so pivot edits can be
	/// undone the same way as for Model objects.
	public UnityEngine.Vector3 PivotChildShift;

	/// <summary>
	/// Fills the base SceneObject fields directly; PivotChildShift stays zero until a pivot edit
	/// records one.
	/// </summary>
	public PrefabEntry(string id, string displayName, GameObject root, string prefabAssetId)
	{
		Id = id;
		DisplayName = displayName;
		Root = root;
		PrefabAssetId = prefabAssetId;
	}
}
