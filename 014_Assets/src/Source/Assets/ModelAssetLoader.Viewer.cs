using UnityEngine;

public partial class ModelAssetLoader
{
	// A model file's own cameras and lights would take over the viewer's; skinned meshes keep bounds that follow their pose.
	private static void PrepareLoadedHierarchyForViewer(GameObject wrapper)
	{
		if (wrapper == null) return;
		foreach (var camera in wrapper.GetComponentsInChildren<Camera>(true)) camera.enabled = false;
		foreach (var light in wrapper.GetComponentsInChildren<Light>(true)) light.enabled = false;
		foreach (var skinned in wrapper.GetComponentsInChildren<SkinnedMeshRenderer>(true)) skinned.updateWhenOffscreen = true;
	}
}
