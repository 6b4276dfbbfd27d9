using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Walks a <see cref="PrefabDefDto"/> and rebuilds the node tree under the supplied root. Three payload
/// kinds are handled: primitives, assets (library lookup + load), and lights (GameObject + Light component);
/// any other kind becomes an empty group. Nodes that fail to build are replaced by a placeholder.
/// </summary>
public static class PrefabInstantiator
{
	/// Creates a root at the given pose (under parent, if any) and populates it from the def.
	public static async UniTask<GameObject> InstantiateAsync(PrefabDefDto def, Vector3 pos, Quaternion rot,
		Vector3 scale, Transform parent, ModelAssetLoader loader, ProjectLibrary lib)
	{
		// Falls back to "Prefab" when the def is null or unnamed; a null def still returns an
		// empty root at the given pose.
		var root = new GameObject(def != null && !string.IsNullOrEmpty(def.name) ? def.name : "Prefab");
		if (parent != null) root.transform.SetParent(parent, worldPositionStays: true);
		// Sets the world pose after parenting, so the pose holds whatever the parent's transform
		// is.
		root.transform.SetPositionAndRotation(pos, rot);
		root.transform.localScale = scale;
		await PopulateAsync(root, def, loader, lib);
		return root;
	}

	/// Rebuilds a prefab's node tree under an EXISTING root: its children are cleared, then every node
	/// and its local transform are recreated.
	public static async UniTask PopulateAsync(GameObject root, PrefabDefDto def, ModelAssetLoader loader, ProjectLibrary lib)
	{
		if (root == null) return;
		// Children are cleared before the def is checked, so a null def leaves the root empty.
		ClearChildren(root);
		if (def == null || def.nodes == null) return;

		// map[i] holds the transform built for node i; parents are resolved against it in a second
		// pass.
		var map = new Transform[def.nodes.Count];
		for (int i = 0; i < def.nodes.Count; i++)
		{
			PrefabNodeDto n = def.nodes[i];
			GameObject go = null;
			List<MaterialOverride> overrides = SceneSerializer.DtosToOverrides(n.overrides);
			try
			{
				switch ((PrefabNodeKind)n.kind)
				{
					case PrefabNodeKind.Primitive:
						// The collider CreatePrimitive adds is removed, so primitive nodes carry
						// none.
						go = GameObject.CreatePrimitive((PrimitiveType)n.prim);
						var col = go.GetComponent<Collider>();
						if (col != null) Object.Destroy(col);
						ApplyNodeOverrides(go, n.name, overrides);
						break;
					case PrefabNodeKind.Model:
						ProjectAsset asset = lib != null ? lib.FindById(n.assetId) : null;
						// A missing library, asset, byte array or loader leaves go null, which
						// falls through to a MissingNode placeholder.
						if (asset != null && asset.Bytes != null && loader != null)
						{
							ModelAssetLoader.ModelLoadResult r;
							// The await sits inside the using, so the stream is disposed only
							// after the load returns.
							using (var ms = new MemoryStream(asset.Bytes))
								r = await loader.LoadFromStreamAsync(ms,
									string.IsNullOrEmpty(n.name) ? "Model" : n.name, "glb",
									false, null, "PNode" + i, root.transform);
							if (r != null && r.Wrapper != null)
							{
								go = r.Wrapper;
								ApplyNodeOverrides(go, n.name, overrides);
							}
						}
						break;
					case PrefabNodeKind.Light:
						go = BuildLight(n.light);
						break;
					default:
						go = new GameObject(string.IsNullOrEmpty(n.name) ? "Group" : n.name);
						break;
				}
			}
			catch (System.Exception e)
			{
				// A throwing node is logged and replaced by a placeholder; the remaining nodes
				// still build.
				Debug.LogError("[PrefabInstantiator] Node " + i + " ('" + n.name + "') failed: " + e);
			}
			// Every index gets a transform, so the parenting pass never reads a null entry.
			if (go == null) go = new GameObject("MissingNode");
			map[i] = go.transform;
		}

		// Parent + local transform assignment after every node has a transform so any child can reference any
		// parent regardless of declaration order. parent == -1 (or out-of-range) hangs the node under root.
		for (int i = 0; i < def.nodes.Count; i++)
		{
			PrefabNodeDto n = def.nodes[i];
			Transform t = map[i];
			Transform parentT = (n.parent >= 0 && n.parent < map.Length) ? map[n.parent] : root.transform;
			// worldPositionStays false makes the stored values act as local ones under the new
			// parent.
			t.SetParent(parentT, worldPositionStays: false);
			t.localPosition = new Vector3(n.px, n.py, n.pz);
			t.localRotation = Quaternion.Euler(n.rx, n.ry, n.rz);
			t.localScale = new Vector3(n.sx, n.sy, n.sz);
		}
	}

	/// Tears down a node tree under a reused root before rebuilding it.
	public static void ClearChildren(GameObject root)
	{
		if (root == null) return;
		var buf = new List<Transform>();
		// Children are copied to a list first, then destroyed.
		for (int i = 0; i < root.transform.childCount; i++) buf.Add(root.transform.GetChild(i));
		for (int i = 0; i < buf.Count; i++)
			if (buf[i] != null) Object.Destroy(buf[i].gameObject);
	}

	/// Per-node override application: build a transient ModelEntry that wraps the GameObject and feed it to
	/// <see cref="OverrideApplier.ApplyAll"/>. This avoids re-implementing the applier for the prefab path.
	private static void ApplyNodeOverrides(GameObject go, string name, List<MaterialOverride> overrides)
	{
		// Without overrides no transient entry is built.
		if (go == null || overrides == null || overrides.Count == 0) return;
		// The id falls back to "node" when the name is empty.
		var entry = new ModelEntry(string.IsNullOrEmpty(name) ? "node" : name, name, go,
			false, default);
		entry.Overrides.AddRange(overrides);
		OverrideApplier.ApplyAll(entry);
	}

	private static GameObject BuildLight(SceneSerializer.LightDto d)
	{
		var go = new GameObject("Light");
		var l = go.AddComponent<Light>();
		if (d != null)
		{
			// The stored kind is cast straight to LightType.
			l.type = (LightType)d.kind;
			l.color = new Color(d.cr, d.cg, d.cb);
			l.intensity = d.intensity;
			l.range = d.range;
			l.spotAngle = d.spotAngle;
			// The stored flag maps only to Soft or None shadows.
			l.shadows = d.shadows ? LightShadows.Soft : LightShadows.None;
		}
		// A null dto still returns a Light with component defaults.
		return go;
	}
}
