/*
 * Decodes the container's scene description, indexes asset blobs by id and file extensions by
 * library id, then creates each model under a new wrapper: a Unity primitive when prim is
 * non-negative, otherwise its blob loaded through the ModelAssetLoader. Each result then takes its
 * saved name and local transform. If anything throws, cancellation included, the wrapper and
 * everything under it are destroyed and the exception is rethrown. On success the wrapper is
 * normalized to the origin and returned with its bounds.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>Builds a project container (.motion) for viewing: its models and primitives placed as saved, under one wrapper.</summary>
public static class ViewerProjectImporter
{
	public static async UniTask<ModelAssetLoader.ModelLoadResult> BuildAsync(byte[] data, ModelAssetLoader loader, string wrapperName,
		Transform parent, CancellationToken cancellationToken)
	{
		var dto = SceneSerializer.Deserialize(Encoding.UTF8.GetString(SceneContainer.Unlock(data)));
		if (dto == null || dto.models == null) throw new InvalidDataException("The project container holds no scene.");

		var blobs = new Dictionary<string, byte[]>();
		foreach (var asset in SceneContainer.ReadAssets(data))
			if (!string.IsNullOrEmpty(asset.Id)) blobs[asset.Id] = asset.Blob;
		var extensions = new Dictionary<string, string>();
		if (dto.library != null)
			foreach (var lib in dto.library)
				if (lib != null && !string.IsNullOrEmpty(lib.id)) extensions[lib.id] = string.IsNullOrEmpty(lib.ext) ? "glb" : lib.ext;

		var wrapper = new GameObject(wrapperName);
		wrapper.transform.SetParent(parent, false);
		try
		{
			foreach (var md in dto.models)
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (md == null) continue;
				GameObject go = null;
				if (md.prim >= 0) go = GameObject.CreatePrimitive((PrimitiveType)md.prim);
				else if (!string.IsNullOrEmpty(md.assetId) && blobs.TryGetValue(md.assetId, out var bytes) && bytes != null)
				{
					string ext = extensions.TryGetValue(md.assetId, out var e) ? e : "glb";
					using var ms = new MemoryStream(bytes);
					var r = await loader.LoadFromStreamAsync(ms, md.name, ext, ext == "zip", null, string.IsNullOrEmpty(md.name) ? "Model" : md.name,
						wrapper.transform, null, cancellationToken);
					go = r?.Wrapper;
				}
				// A model with no matching blob, or whose load returned nothing, is skipped rather
				// than treated as an error.
				if (go == null) continue;
				if (!string.IsNullOrEmpty(md.name)) go.name = md.name;
				// worldPositionStays is false, so the saved values below apply relative to the
				// wrapper.
				go.transform.SetParent(wrapper.transform, false);
				go.transform.localPosition = new Vector3(md.px, md.py, md.pz);
				go.transform.localRotation = Quaternion.Euler(md.rx, md.ry, md.rz);
				go.transform.localScale = new Vector3(md.sx, md.sy, md.sz);
			}
		}
		catch
		{
			Object.Destroy(wrapper);
			throw;
		}

		var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var bounds);
		return new ModelAssetLoader.ModelLoadResult { Wrapper = wrapper, HasBounds = hasBounds, Bounds = bounds };
	}
}
