using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Modal play state that scene chrome doesn't cover. Captured at Play enter, restored at Exit:
/// • local transforms of game objects carrying <see cref="StateCycler"/> / <see cref="InteractionSequence"/> /
///   <see cref="ClickAction"/>, which interactions may change during play;
/// • the enabled flag and shared materials of every renderer beneath those objects.
/// On restore the cycler / sequence state is reset as well.
/// </summary>
public static class PlayModeStateScope
{
	private struct RendererState
	{
		public Renderer Renderer;
		public Material[] Materials;
		public bool Enabled;
	}

	private struct ObjectState
	{
		public Transform Transform;
		public Vector3 LocalPosition;
		public Quaternion LocalRotation;
		public Vector3 LocalScale;
		public List<RendererState> Renderers;
	}

	private static readonly List<ObjectState> _states = new List<ObjectState>();

	public static void Capture()
	{
		_states.Clear();
		// A set, so an object carrying several of these components is captured once.
		var seen = new HashSet<GameObject>();
		Collect<StateCycler>(seen);
		Collect<InteractionSequence>(seen);
		Collect<ClickAction>(seen);
		foreach (GameObject go in seen)
		{
			if (go == null) continue;
			var st = new ObjectState
			{
				Transform = go.transform,
				LocalPosition = go.transform.localPosition,
				LocalRotation = go.transform.localRotation,
				LocalScale = go.transform.localScale,
				Renderers = new List<RendererState>(),
			};
			// Includes inactive children, so renderers that were hidden at Capture are restored
			// too.
			foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
			{
				if (r == null) continue;
				st.Renderers.Add(new RendererState { Renderer = r, Materials = r.sharedMaterials, Enabled = r.enabled });
			}
			_states.Add(st);
		}
	}

	public static void Restore()
	{
		for (int i = 0; i < _states.Count; i++)
		{
			ObjectState st = _states[i];
			// Objects destroyed during play are skipped.
			if (st.Transform == null) continue;
			st.Transform.localPosition = st.LocalPosition;
			st.Transform.localRotation = st.LocalRotation;
			st.Transform.localScale = st.LocalScale;
			for (int k = 0; k < st.Renderers.Count; k++)
			{
				RendererState rs = st.Renderers[k];
				if (rs.Renderer == null) continue;
				rs.Renderer.enabled = rs.Enabled;
				// Materials are written back only when a non-null array was captured.
				if (rs.Materials != null) rs.Renderer.sharedMaterials = rs.Materials;
			}
			// Controller state (animation time / swap index) must follow the restored transform and
			// downstream rendering, or the scene resumes mid-animation with stale pose vs. enable.
			GameObject go = st.Transform.gameObject;
			var cycler = go.GetComponent<StateCycler>();
			// Cycler index goes back to 0 and sequence index to -1.
			if (cycler != null) cycler.Index = 0;
			var seq = go.GetComponent<InteractionSequence>();
			if (seq != null) seq.Index = -1;
		}
		// Cleared, so a second Restore without a new Capture does nothing.
		_states.Clear();
	}

	private static void Collect<T>(HashSet<GameObject> into) where T : Component
	{
		// Includes inactive objects; no sort is needed since results go into a set.
		T[] all = Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
		for (int i = 0; i < all.Length; i++)
			if (all[i] != null) into.Add(all[i].gameObject);
	}
}
