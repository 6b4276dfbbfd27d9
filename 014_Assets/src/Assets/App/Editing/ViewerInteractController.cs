using System.Collections.Generic;
using UnityEngine;

/// <summary>Play-mode clicks: a click on a model fires its interaction (a sequence's next step, else a state cycler's next state). Enabled only in play mode.</summary>
public class ViewerInteractController : MonoBehaviour
{
	[SerializeField] private Camera _camera;
	[SerializeField] private ModelAnimationController _anim;

	private void Update()
	{
		if (!Input.GetMouseButtonDown(0) || PointerRouter.OverUiOrWidget()) return;
		Camera cam = _camera != null ? _camera : Camera.main;
		if (cam != null) Click(cam.ScreenPointToRay(Input.mousePosition));
	}

	/// <summary>Fires the interaction of the nearest model the ray hits; false when nothing reacts.</summary>
	public bool Click(Ray ray)
	{
		ModelSceneController scene = EditorServices.Get<ModelSceneController>();
		IReadOnlyList<GameObject> models = scene != null ? scene.RuntimeModels : null;
		GameObject picked = null;
		float best = float.MaxValue;
		for (int i = 0; models != null && i < models.Count; i++)
			if (models[i] != null && models[i].activeInHierarchy && MeshRaycaster.Raycast(models[i], ray, out float t) && t < best) { best = t; picked = models[i]; }
		if (_anim == null) _anim = EditorServices.Get<ModelAnimationController>();
		for (Transform tr = picked != null ? picked.transform : null; tr != null; tr = tr.parent)
		{
			InteractionSequence seq = tr.GetComponent<InteractionSequence>();
			if (seq != null && seq.enabled && seq.Steps.Count > 0) { seq.Advance(_anim); return true; }
			StateCycler sc = tr.GetComponent<StateCycler>();
			if (sc != null && sc.enabled && sc.States.Count > 0) { sc.Advance(_anim); return true; }
		}
		return false;
	}
}
