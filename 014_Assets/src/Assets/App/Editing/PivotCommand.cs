using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Undo entry for one or more pivot shifts: before / after snapshots of each root's world position, each
/// child's local position and the object's recorded pivot shift. Reapplies the before / after snapshot;
/// Redo simplicity is more valuable than diff math.
/// </summary>
public class PivotCommand : IEditorCommand
{
	/// <summary>
	/// Children, ChildLocalBefore and ChildLocalAfter are parallel arrays and must have the same
	/// length.
	/// </summary>
	public struct Item
	{
		public Transform Root;
		public Vector3 RootBefore;
		public Vector3 RootAfter;
		public Transform[] Children;
		public Vector3[] ChildLocalBefore;
		public Vector3[] ChildLocalAfter;
		public SceneObject Object;
		public Vector3 ShiftBefore;
		public Vector3 ShiftAfter;
	}

	private readonly List<Item> _items;

	public PivotCommand(List<Item> items) { _items = items; }

	public void Undo() { Apply(false); }
	public void Redo() { Apply(true); }

	/// <summary>
	/// Never merges, so each pivot shift stays its own undo step.
	/// </summary>
	public bool TryMerge(IEditorCommand newer) => false;
	public void Discard() { }

	private void Apply(bool after)
	{
		for (int i = 0; i < _items.Count; i++)
		{
			var it = _items[i];
			if (it.Root == null) continue;
			// The root is set in world space and the children in local space relative to it.
			it.Root.position = after ? it.RootAfter : it.RootBefore;
			for (int k = 0; k < it.Children.Length; k++)
			{
				if (it.Children[k] == null) continue;
				it.Children[k].localPosition = after ? it.ChildLocalAfter[k] : it.ChildLocalBefore[k];
			}
			// Only ModelEntry and PrefabEntry track a shift; other objects get only their
			// transforms restored.
			if (it.Object is ModelEntry m) m.PivotChildShift = after ? it.ShiftAfter : it.ShiftBefore;
			else if (it.Object is PrefabEntry p) p.PivotChildShift = after ? it.ShiftAfter : it.ShiftBefore;
		}
	}
}
