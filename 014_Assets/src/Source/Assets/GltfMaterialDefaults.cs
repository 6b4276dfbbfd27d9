using System.Text;
using System.Text.Json.Nodes;
using GLTFast;
using UnityEngine;

/// <summary>Writes each glTF material's own factors (metallic, roughness, double-sided, alpha mask) into the properties the viewer's
/// material panel reads, so its sliders start at the file's values.</summary>
public static class GltfMaterialDefaults
{
	private const uint JsonChunk = 0x4E4F534A;

	public static void Apply(GltfImport gltf, byte[] sourceBytes)
	{
		if (gltf == null || sourceBytes == null || gltf.MaterialCount == 0) return;
		JsonArray materials;
		try
		{
			string json = GlbChunkUtil.TryExtract(sourceBytes, JsonChunk, out var chunk)
				? Encoding.UTF8.GetString(chunk).TrimEnd('\0', ' ')
				: Encoding.UTF8.GetString(sourceBytes);
			materials = JsonNode.Parse(json)?["materials"] as JsonArray;
		}
		catch { return; }
		if (materials == null) return;
		for (int i = 0; i < materials.Count && i < gltf.MaterialCount; i++)
		{
			var m = gltf.GetMaterial(i);
			var src = materials[i];
			if (m == null || src == null) continue;
			var pbr = src["pbrMetallicRoughness"];
			m.SetFloat("_Metallic", (float?)pbr?["metallicFactor"] ?? 1f);
			m.SetFloat("_Smoothness", 1f - ((float?)pbr?["roughnessFactor"] ?? 1f));
			m.SetFloat("_Cull", (bool?)src["doubleSided"] == true ? 0f : 2f);
			bool mask = (string)src["alphaMode"] == "MASK";
			m.SetFloat("_AlphaClip", mask ? 1f : 0f);
			m.SetFloat("_Cutoff", (float?)src["alphaCutoff"] ?? 0.5f);
		}
	}
}
