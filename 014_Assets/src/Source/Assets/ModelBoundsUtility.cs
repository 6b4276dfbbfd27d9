/*
 * Computes world-space bounding boxes for a model hierarchy and moves its wrapper so the model
 * sits centred at the origin on Y=0. Renderer bounds are used first; mesh bounds, transformed to
 * world space, are the fallback.
 */
using UnityEngine;

public static class ModelBoundsUtility
{
	/// <summary>
	/// The bounds are recomputed after the move rather than offset. For example, center (2,5,-1)
	/// with min.y 3 gives offset (2,3,-1), so the new center is (0,2,0) and min.y is 0.
	/// </summary>
	public static bool NormalizeWrapperToOrigin(GameObject wrapper, out Bounds normalizedBounds)
	{
		normalizedBounds = default;
		if (wrapper == null)
		{
			return false;
		}

		if (!TryCalculateWorldBounds(wrapper, out var initialBounds))
		{
			return false;
		}

		// Grounded at Y=0 while preserving horizontal centering.
		var offset = new Vector3(initialBounds.center.x, initialBounds.min.y, initialBounds.center.z);

		// Move the root wrapper so the hierarchy is normalized around world origin.
		wrapper.transform.position -= offset;
		return TryCalculateWorldBounds(wrapper, out normalizedBounds);
	}

	public static bool TryCalculateWorldBounds(GameObject root, out Bounds bounds)
	{
		bounds = default;
		if (root == null)
		{
			return false;
		}

		var hasBounds = false;

		// Passing true includes inactive objects in the search.
		var renderers = root.GetComponentsInChildren<Renderer>(true);
		for (var i = 0; i < renderers.Length; i++)
		{
			var renderer = renderers[i];
			if (renderer == null) continue;

			if (!hasBounds)
			{
				bounds = renderer.bounds;
				hasBounds = true;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		if (hasBounds)
		{
			return true;
		}

		// Fallback: some imports can have meshes but no renderers.
		var meshFilters = root.GetComponentsInChildren<MeshFilter>(true);
		for (var i = 0; i < meshFilters.Length; i++)
		{
			var meshFilter = meshFilters[i];
			if (meshFilter == null || meshFilter.sharedMesh == null) continue;

			var filterBounds = TransformBounds(meshFilter.transform.localToWorldMatrix, meshFilter.sharedMesh.bounds);

			if (!hasBounds)
			{
				bounds = filterBounds;
				hasBounds = true;
			}
			else
			{
				bounds.Encapsulate(filterBounds);
			}
		}

		return hasBounds;
	}

	/// <summary>
	/// Builds the tightest axis-aligned box around the transformed box. For example, extents
	/// (1,2,0) rotated 90° about Z give axisX (0,1,0) and axisY (-2,0,0), so the new extents are
	/// (2,1,0).
	/// </summary>
	private static Bounds TransformBounds(Matrix4x4 matrix, Bounds localBounds)
	{
		// Compute world-space AABB from local-space bounds by transforming each axis independently.
		var center = matrix.MultiplyPoint3x4(localBounds.center);
		var extents = localBounds.extents;

		var axisX = matrix.MultiplyVector(new Vector3(extents.x, 0f, 0f));
		var axisY = matrix.MultiplyVector(new Vector3(0f, extents.y, 0f));
		var axisZ = matrix.MultiplyVector(new Vector3(0f, 0f, extents.z));

		var newExtents = new Vector3(
			Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x),
			Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y),
			Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z));

		return new Bounds(center, newExtents * 2f);
	}
}
