using UnityEngine;

/// <summary>
/// Keeps an outline hull renderer in sync with its source renderer: mirrors the source's
/// visibility and, for skinned meshes, copies the current blend-shape weights every frame so the
/// hull follows the deformed silhouette.
/// </summary>
[DisallowMultipleComponent]
public class OutlineHull : MonoBehaviour
{
	private Renderer _source;
	private Renderer _hull;
	private SkinnedMeshRenderer _sourceSkinned;
	private SkinnedMeshRenderer _hullSkinned;

	/// <summary>Re-points at a source renderer + its hull (recycled hull object, new binding).</summary>
	public void Bind(Renderer source, Renderer hull)
	{
		_source = source;
		_hull = hull;
		_sourceSkinned = source as SkinnedMeshRenderer;
		_hullSkinned = hull as SkinnedMeshRenderer;
		// Sync at once so a recycled hull shows no stale state for a frame.
		Sync();
	}

	/// <summary>
	/// LateUpdate picks up visibility and weight changes made during Update in the same frame.
	/// </summary>
	private void LateUpdate() => Sync();

	private void Sync()
	{
		if (_source == null || _hull == null) return;
		_hull.enabled = _source.enabled && !_source.forceRenderingOff && _source.gameObject.activeInHierarchy;
		// Copy the current blend-shape weights so the hull deforms like the source.
		if (_hullSkinned != null && _sourceSkinned != null && _hullSkinned.sharedMesh != null)
		{
			// Indices come from the hull mesh and the source is read at the same indices, so both
			// meshes must list blend shapes in the same order.
			var bsc = _hullSkinned.sharedMesh.blendShapeCount;
			for (var i = 0; i < bsc; i++) _hullSkinned.SetBlendShapeWeight(i, _sourceSkinned.GetBlendShapeWeight(i));
		}
	}
}
