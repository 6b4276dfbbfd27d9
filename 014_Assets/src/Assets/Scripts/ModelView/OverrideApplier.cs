using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Applies a model's per-slot material overrides onto its live materials. A slot without an
/// override keeps its imported look; an overridden slot gets its scalar factors and texture maps
/// applied, its shader optionally swapped to the toon shader, and its surface mode changed.
/// Non-destructive: imported materials are never mutated — the first write to a slot swaps the
/// renderer slot to a fresh instance, and a pristine per-slot snapshot allows a full restore.
/// </summary>
public static class OverrideApplier
{
	private const string ToonShaderName = "DORVILIN/ModelView/Toon";
	private static Shader _toonShader;

	/// <summary>The toon shader used for the unlit shader mode.</summary>
	private static Shader ToonShader
	{
		get
		{
			// A null result is not cached, so the lookup repeats until the shader is found.
			if (_toonShader == null) _toonShader = Shader.Find(ToonShaderName);
			return _toonShader;
		}
	}

	/// <summary>
	/// Applies every override entry of a model. Owned materials are first restored from their
	/// pristine snapshots, then each override is resolved to at most one slot (by slot name first,
	/// falling back to the flat slot index) and applied.
	/// </summary>
	public static void ApplyAll(ModelEntry entry)
	{
		if (entry == null || entry.Root == null) return;

		// 1) Restore every owned (already-cloned) material from its pristine snapshot.
		foreach (var pair in entry.PristineByOwned)
		{
			// Every pass restarts from the imported state, so overrides removed since the last
			// pass leave no trace.
			if (pair.Key == null || pair.Value == null) continue;
			// Shader first: CopyPropertiesFromMaterial transfers properties, not the shader.
			if (pair.Key.shader != pair.Value.shader) pair.Key.shader = pair.Value.shader;
			pair.Key.CopyPropertiesFromMaterial(pair.Value);
			// Keywords and queue are copied explicitly, undoing emission, normal-map and surface
			// changes from earlier passes.
			pair.Key.shaderKeywords = pair.Value.shaderKeywords;
			pair.Key.renderQueue = pair.Value.renderQueue;
		}

		var slots = MaterialSlots.Collect(entry.Root);
		// Name matching skips claimed slots, so two overrides keyed "Body" fill two "Body" slots
		// in order.
		var claimed = new HashSet<int>();
		for (var i = 0; i < entry.Overrides.Count; i++)
		{
			var ov = entry.Overrides[i];
			if (ov == null) continue;
			// Name-first: an override keyed on a slot name finds its slot; the flat index is
			// the fallback for unnamed overrides.
			var target = -1;
			if (!string.IsNullOrEmpty(ov.SlotKey))
				for (var n = 0; n < slots.Count; n++)
					if (!claimed.Contains(n) && slots[n].Name == ov.SlotKey) { target = n; break; }
			// An empty key or a name miss falls back to SlotIndex; a negative or out-of-range
			// index skips the override.
			if (target < 0) target = ov.SlotIndex;
			if (target >= 0 && target < slots.Count)
			{
				claimed.Add(target);
				Apply(entry, slots[target], ov);
			}
		}
	}

	/// <summary>
	/// Applies one override to one slot's material, cloning the shared material into an owned
	/// instance on first contact.
	/// </summary>
	public static void Apply(ModelEntry entry, MaterialSlots.Slot slot, MaterialOverride ov)
	{
		var renderer = slot.Renderer;
		if (entry == null || renderer == null || ov == null) return;
		// The returned array must be written back for changes to reach the renderer.
		var mats = renderer.sharedMaterials;
		if (slot.Index < 0 || slot.Index >= mats.Length) return;
		var mat = mats[slot.Index];
		if (mat == null) return;

		// First contact per slot: clone into an owned instance and keep a pristine snapshot.
		if (!entry.OwnedMaterials.Contains(mat))
		{
			// The snapshot is never assigned to a renderer, so it stays as imported.
			var originalMat = new Material(mat);
			var instance = new Material(mat);
			entry.OwnedMaterials.Add(instance);
			entry.PristineByOwned[instance] = originalMat;
			mats[slot.Index] = instance;
			renderer.sharedMaterials = mats;
			mat = instance;
		}

		// Shader swap first — the scalar writes below then target the active shader's
		// properties. Otherwise restore the imported shader from the pristine snapshot.
		if (ov.ShaderMode.HasValue && ov.ShaderMode.Value == SHADER_UNLIT)
			SwapToToon(mat);
		else
			RestoreOriginalShader(entry, mat);

		// Scalar factors: write to whichever property names the active shader exposes.
		if (ov.BaseColor.HasValue) SetColorAll(mat, ov.BaseColor.Value, "_BaseColor", "_Color", "baseColorFactor");
		// Runs after BaseColor, so Opacity wins: BaseColor (1,0,0,1) with Opacity 0.3 gives
		// (1,0,0,0.3).
		if (ov.Opacity.HasValue) SetAlphaAll(mat, Mathf.Clamp01(ov.Opacity.Value), "_BaseColor", "_Color", "baseColorFactor");
		if (ov.Metallic.HasValue) SetFloatAll(mat, ov.Metallic.Value, "_Metallic", "metallicFactor");
		if (ov.Smoothness.HasValue)
		{
			SetFloatAll(mat, ov.Smoothness.Value, "_Smoothness", "_Glossiness");
			// Roughness is the inverse of smoothness: 0.8 becomes 0.2.
			if (mat.HasProperty("roughnessFactor")) mat.SetFloat("roughnessFactor", 1f - ov.Smoothness.Value);
		}
		if (ov.EmissionColor.HasValue)
		{
			var emission = ov.EmissionColor.Value;
			// Negative intensity clamps to 0; (1, 0.5, 0) at intensity 2 becomes (2, 1, 0).
			if (ov.EmissionIntensity.HasValue) emission *= Mathf.Max(0f, ov.EmissionIntensity.Value);
			SetColorAll(mat, emission, "_EmissionColor", "emissiveFactor");
			mat.EnableKeyword("_EMISSION");
		}
		if (ov.NormalScale.HasValue) SetFloatAll(mat, ov.NormalScale.Value, "_BumpScale", "normalScale");
		if (ov.Occlusion.HasValue) SetFloatAll(mat, ov.Occlusion.Value, "_OcclusionStrength", "occlusionStrength");
		if (ov.Tiling.HasValue) SetTilingAll(mat, ov.Tiling.Value, "_BaseMap", "_MainTex", "baseColorTexture");
		if (ov.DoubleSided.HasValue)
		{
			// _Cull: 0 = Off, 2 = Back.
			SetFloatAll(mat, ov.DoubleSided.Value ? 0f : 2f, "_Cull", "_CullMode");
			mat.doubleSidedGI = ov.DoubleSided.Value;
		}

		// Texture maps from the project library; without an override the pristine map is restored.
		var lib = ProjectLibrary.Active;
		// With no active library, texture maps are neither set nor restored.
		if (lib != null)
		{
			// pr may be null; restoring then clears the listed maps.
			entry.PristineByOwned.TryGetValue(mat, out var pr);
			if (!string.IsNullOrEmpty(ov.BaseMapId))
			{
				var tex = lib.GetTexture(ov.BaseMapId);
				// An unknown id leaves the current map in place.
				if (tex != null) SetTextureAll(mat, tex, "_BaseMap", "_MainTex", "baseColorTexture");
			}
			else
			{
				// Carries the imported map across property names, e.g. a pristine baseColorTexture
				// onto the toon shader's _BaseMap.
				if (RestoreTextureAll(mat, pr, "_BaseMap", "_MainTex", "baseColorTexture") == null && pr != null)
					SetTextureAll(mat, FirstTexture(pr, "_BaseMap", "_MainTex", "baseColorTexture"), "_BaseMap", "_MainTex", "baseColorTexture");
			}

			if (!string.IsNullOrEmpty(ov.NormalMapId))
			{
				var tex = lib.GetTexture(ov.NormalMapId);
				if (tex != null)
				{
					SetTextureAll(mat, tex, "_BumpMap", "_NormalMap", "normalTexture");
					mat.EnableKeyword("_NORMALMAP");
				}
			}
			else if (RestoreTextureAll(mat, pr, "_BumpMap", "_NormalMap", "normalTexture") == null)
			{
				// With no normal map after restoring, the keyword is turned off.
				mat.DisableKeyword("_NORMALMAP");
			}

			if (!string.IsNullOrEmpty(ov.EmissionMapId))
			{
				var tex = lib.GetTexture(ov.EmissionMapId);
				if (tex != null)
				{
					SetTextureAll(mat, tex, "_EmissionMap", "emissiveTexture");
					mat.EnableKeyword("_EMISSION");
				}
			}
			else if (RestoreTextureAll(mat, pr, "_EmissionMap", "emissiveTexture") == null
			         && !ov.EmissionColor.HasValue
			         && (pr == null || !pr.IsKeywordEnabled("_EMISSION")))
			{
				// Emission stays on if a color is set or the imported material had it enabled.
				mat.DisableKeyword("_EMISSION");
			}
		}

		// --- Alpha cutoff + surface mode ---
		if (ov.AlphaCutoff.HasValue)
			SetFloatAll(mat, ov.AlphaCutoff.Value, "_Cutoff", "_AlphaClipThreshold", "alphaCutoff");
		if (ov.SurfaceMode.HasValue) ApplySurface(mat, ov.SurfaceMode.Value);
	}

	// --- Shader swap ---

	private const int SHADER_UNLIT = 1;

	/// <summary>
	/// Any other mode value is treated as opaque.
	/// </summary>
	private const int SURF_TRANSPARENT = 1;
	private const int SURF_CUTOUT = 2;

	/// <summary>
	/// Swaps the material to the toon shader, carrying over the base map, base color and
	/// emission color from the current shader.
	/// </summary>
	private static void SwapToToon(Material mat)
	{
		var toon = ToonShader;
		if (toon == null || mat.shader == toon) return;

		// Read before swapping, because these property names may not exist on the toon shader.
		var baseMap = FirstTexture(mat, "_BaseMap", "_MainTex", "baseColorTexture");
		var baseColor = FirstColor(mat, Color.white, "_BaseColor", "_Color", "baseColorFactor");
		var emission = FirstColor(mat, Color.black, "_EmissionColor", "emissiveFactor");

		mat.shader = toon;
		if (baseMap != null) mat.SetTexture("_BaseMap", baseMap);
		mat.SetColor("_BaseColor", baseColor);
		mat.SetColor("_EmissionColor", emission);
	}

	/// <summary>Restores the pristine shader and its properties if the material's shader was swapped.</summary>
	private static void RestoreOriginalShader(ModelEntry entry, Material mat)
	{
		if (entry.PristineByOwned.TryGetValue(mat, out var pristine) && pristine != null && mat.shader != pristine.shader)
		{
			mat.shader = pristine.shader;
			// Restores the imported values, replacing anything written earlier in this call.
			mat.CopyPropertiesFromMaterial(pristine);
		}
	}

	private static Texture FirstTexture(Material m, params string[] props)
	{
		foreach (var prop in props)
			if (m.HasProperty(prop))
			{
				var t = m.GetTexture(prop);
				if (t != null) return t;
			}
		return null;
	}

	private static Color FirstColor(Material m, Color fallback, params string[] props)
	{
		foreach (var prop in props)
			if (m.HasProperty(prop)) return m.GetColor(prop);
		return fallback;
	}

	/// <summary>
	/// Sets the surface mode: opaque (default), transparent (alpha blend) or cutout (alpha test),
	/// writing the matching keywords, blend/ZWrite properties and render queue.
	/// </summary>
	private static void ApplySurface(Material m, int mode)
	{
		var srcBlend = BlendMode.One;
		var dstBlend = BlendMode.Zero;
		var zWrite = 1f;
		// Unity queues: 2000 Geometry, 2450 AlphaTest, 3000 Transparent.
		var queue = 2000;

		// Clear all surface keywords before applying the chosen mode.
		m.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
		m.DisableKeyword("_ALPHABLEND_ON");
		m.DisableKeyword("_ALPHAPREMULTIPLY_ON");
		m.DisableKeyword("_ALPHATEST_ON");

		if (mode == SURF_TRANSPARENT)
		{
			srcBlend = BlendMode.SrcAlpha;
			dstBlend = BlendMode.OneMinusSrcAlpha;
			zWrite = 0f;
			queue = 3000;
			m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
			m.EnableKeyword("_ALPHABLEND_ON");
		}
		else if (mode == SURF_CUTOUT)
		{
			queue = 2450;
			m.EnableKeyword("_ALPHATEST_ON");
		}

		SetFloatAll(m, mode == SURF_TRANSPARENT ? 1f : 0f, "_Surface");
		SetFloatAll(m, mode == SURF_CUTOUT ? 1f : 0f, "_AlphaClip");
		SetFloatAll(m, zWrite, "_ZWrite");
		// BlendMode is stored as a float: One 1, Zero 0, SrcAlpha 5, OneMinusSrcAlpha 10.
		SetFloatAll(m, (int)srcBlend, "_SrcBlend");
		SetFloatAll(m, (int)dstBlend, "_DstBlend");
		m.renderQueue = queue;
	}

	// --- Property writers: write the value to every listed property the material has ---

	private static void SetColorAll(Material m, Color c, params string[] props)
	{
		foreach (var prop in props) if (m.HasProperty(prop)) m.SetColor(prop, c);
	}

	private static void SetAlphaAll(Material m, float a, params string[] props)
	{
		foreach (var prop in props)
		{
			if (m.HasProperty(prop))
			{
				var c = m.GetColor(prop);
				c.a = a;
				m.SetColor(prop, c);
			}
		}
	}

	private static void SetFloatAll(Material m, float v, params string[] props)
	{
		foreach (var prop in props) if (m.HasProperty(prop)) m.SetFloat(prop, v);
	}

	private static void SetTilingAll(Material m, Vector2 t, params string[] texProps)
	{
		foreach (var prop in texProps) if (m.HasProperty(prop)) m.SetTextureScale(prop, t);
	}

	// --- Texture maps (library assets + pristine restore) ---

	private static void SetTextureAll(Material m, Texture tex, params string[] props)
	{
		foreach (var prop in props) if (m.HasProperty(prop)) m.SetTexture(prop, tex);
	}

	/// <summary>
	/// Writes the pristine (imported) map to every listed property, or null to clear it.
	/// Returns the texture written (null = nothing to show).
	/// </summary>
	private static Texture RestoreTextureAll(Material m, Material pristine, params string[] props)
	{
		Texture any = null;
		foreach (var prop in props)
		{
			if (!m.HasProperty(prop)) continue;
			// A property missing on the snapshot is cleared.
			var t = pristine != null && pristine.HasProperty(prop) ? pristine.GetTexture(prop) : null;
			m.SetTexture(prop, t);
			// When several properties hold maps, the last non-null one is returned.
			if (t != null) any = t;
		}
		return any;
	}
}
