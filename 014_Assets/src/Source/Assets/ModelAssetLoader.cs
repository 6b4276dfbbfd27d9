/*
 * Loads a 3D model into a new wrapper GameObject under a given parent, from a local path, a remote
 * URL or a stream. glb and gltf data goes through glTFast, via LoadGltfAsync or
 * LoadGltfFromBytesAsync; other formats go through TriLib, whose load, materials, progress and
 * error callbacks are turned into one awaitable task. A shared completed flag makes sure that task
 * is settled only once. After loading, the hierarchy is prepared for the viewer and the wrapper is
 * shifted so the model is centred on X/Z and grounded at Y=0. On any exception the wrapper is
 * destroyed and the exception rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using GLTFast;
using GLTFast.Loading;
using GLTFast.Logging;
using GLTFast.Materials;
using TriLibCore;
using TriLibCore.Mappers;
using UnityEngine;
using UnityEngine.Networking;

public partial class ModelAssetLoader
{
	/// <summary>
	/// Wrapper is the root made by CreateWrapper. Bounds holds the world bounds after normalization
	/// and is meaningful only when HasBounds is true. Context is null for glTFast loads.
	/// </summary>
	public class ModelLoadResult
	{
		public GameObject Wrapper;
		public bool HasBounds;
		public Bounds Bounds;
		public AssetLoaderContext Context;
		// Raw scene extras chunk taken out of the GLB, or null.
		public byte[] SceneExtras;
	}

	private readonly AssetLoaderOptions _loaderOptions;
	/// <summary>
	/// Timeout for TriLib web requests on remote non-glTF downloads; it is 30 unless a config is
	/// given.
	/// </summary>
	private readonly int _loadTimeoutSeconds = 30;

	public ModelAssetLoader(GameGeneralConfig config = null)
	{
		_loaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
		_loaderOptions.ReadEnabled = true;

		if (config != null)
		{
			// For example, a configured 2 becomes 5 and 600 becomes 300.
			_loadTimeoutSeconds = Mathf.Clamp(config.modelLoadTimeoutSeconds, 5, 300);
		}

		// ApplyConfig returns early on a null config, so coroutine settings stay at TriLib
		// defaults; the legacy animation settings are applied either way.
		ApplyConfig(config);
		ConfigureLegacyAnimations();
	}

	// -- Local path ---------------------------------------------------

	public async UniTask<ModelLoadResult> LoadLocalAsync(
		string localPath,
		string wrapperName,
		Transform parent,
		Action<float> onProgress = null,
		System.Threading.CancellationToken cancellationToken = default)
	{
		// A blank path yields null rather than an exception, so callers must handle a null result.
		if (string.IsNullOrWhiteSpace(localPath)) return null;
		cancellationToken.ThrowIfCancellationRequested();

		if (!File.Exists(localPath)) throw new FileNotFoundException($"Model file was not found: {localPath}");

		// glTF files skip the wrapper creation below, because the glTF pipeline creates its own
		// wrapper.
		if (IsGltfExtension(GetExtensionWithoutDot(localPath)))
		{
			return await LoadGltfAsync(null, localPath, wrapperName, parent, onProgress, cancellationToken);
		}

		var wrapper = CreateWrapper(wrapperName, parent);
		AssetLoaderContext loadedContext = null;

		try
		{
			onProgress?.Invoke(0f);
			var tcs = new UniTaskCompletionSource<AssetLoaderContext>();
			// Set by whichever comes first: materials done, error, or cancellation. Every later
			// callback returns early, so tcs is settled at most once and no progress is reported
			// after the end.
			bool completed = false;

			// The registration is disposed when the method exits, so a cancel after completion no
			// longer touches tcs.
			using var cancellationRegistration = cancellationToken.Register(() =>
			{
				if (completed) return;
				completed = true;
				tcs.TrySetException(new OperationCanceledException(cancellationToken));
			});

			AssetLoader.LoadModelFromFile(
				localPath,
				ctx =>
				{
					if (completed) return;
					loadedContext = ctx;
					if (ctx != null && ctx.RootGameObject != null)
					{
						// The model stays hidden between the load and materials callbacks and is
						// reactivated once materials are ready.
						ctx.RootGameObject.SetActive(false);
					}

					onProgress?.Invoke(0.9f);
				},
				ctx =>
				{
					if (completed) return;
					completed = true;
					loadedContext = ctx;
					// Texture byte sizes can only be read after materials finish, when
					// LoadedTextures is filled.
					RegisterTriLibTextureSizes(ctx);
					if (ctx != null && ctx.RootGameObject != null)
					{
						ctx.RootGameObject.SetActive(true);
					}

					onProgress?.Invoke(1f);
					tcs.TrySetResult(ctx);
				},
				(ctx, progress) =>
				{
					if (completed) return;
					// Treat load+materials as one continuous progress bar: load reports first (0–0.9),
					// materials then fill the rest (0.9–1.0).
					onProgress?.Invoke(Mathf.Clamp01(progress * 0.9f));
				},
				error =>
				{
					if (completed) return;
					completed = true;
					tcs.TrySetException(new Exception(error != null ? error.ToString() : "TriLib loading error."));
				},
				wrapper,
				_loaderOptions);

			// AttachExternalCancellation lets the await end on cancel even if TriLib never calls
			// back.
			await tcs.Task.AttachExternalCancellation(cancellationToken);

			// Normalize before wrapper.rotation is written by the caller.
			PrepareLoadedHierarchyForViewer(wrapper);
			// Returns false when nothing has renderers or meshes; then Bounds is default and the
			// wrapper is not moved.
			var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var normalized);

			return new ModelLoadResult
			{
				Wrapper = wrapper,
				HasBounds = hasBounds,
				Bounds = normalized,
				Context = loadedContext
			};
		}
		catch
		{
			// Destroying the wrapper also removes whatever TriLib had already parented under it.
			if (wrapper != null)
				UnityEngine.Object.Destroy(wrapper);
			throw;
		}
	}

	// -- Remote URL ---------------------------------------------------

	public async UniTask<ModelLoadResult> LoadRemoteAsync(
		string remoteUrl,
		string wrapperName,
		Transform parent,
		Action<float> onProgress = null,
		System.Threading.CancellationToken cancellationToken = default,
		string fileNameHint = null)
	{
		if (string.IsNullOrWhiteSpace(remoteUrl)) return null;
		cancellationToken.ThrowIfCancellationRequested();

		// The URL path is tried first, then fileNameHint. For example, a URL ending in "get?id=5"
		// with hint "car.FBX" gives "fbx".
		var remoteExtension = GetExtensionWithoutDot(remoteUrl);
		if (string.IsNullOrWhiteSpace(remoteExtension))
		{
			remoteExtension = GetExtensionWithoutDot(fileNameHint);
		}

		if (IsGltfExtension(remoteExtension))
		{
			return await LoadGltfAsync(remoteUrl, null, wrapperName, parent, onProgress, cancellationToken, remoteExtension);
		}

		// Only fbx passes past this check. A URL and hint that both lack an extension give null,
		// which also throws here.
		if (!string.Equals(remoteExtension, "fbx", StringComparison.OrdinalIgnoreCase))
		{
			throw new NotSupportedException($"Unsupported remote model format '{remoteExtension}'. Supported: fbx, glb, gltf. ({remoteUrl})");
		}

		var wrapper = CreateWrapper(wrapperName, parent);
		AssetLoaderContext loadedContext = null;

		try
		{
			var extensionHint = remoteExtension;
			var isZipDownload  = string.Equals(extensionHint, "zip", StringComparison.OrdinalIgnoreCase);
			if (string.IsNullOrWhiteSpace(extensionHint)) extensionHint = null;
			var webRequest = AssetDownloader.CreateWebRequest(
				remoteUrl,
				AssetDownloader.HttpRequestMethod.Get,
				null,
				_loadTimeoutSeconds);
			ApplyRemoteModelRequestHeaders(webRequest);

			var tcs = new UniTaskCompletionSource<AssetLoaderContext>();
			bool completed = false;

			using var cancellationRegistration = cancellationToken.Register(() =>
			{
				if (completed) return;
				completed = true;
				// Cancelling aborts the download as well as failing the task.
				webRequest.Abort();
				tcs.TrySetException(new OperationCanceledException(cancellationToken));
			});

			AssetDownloader.LoadModelFromUri(
				webRequest,
				ctx =>
				{
					if (completed) return;
					loadedContext = ctx;
					if (ctx != null && ctx.RootGameObject != null)
					{
						ctx.RootGameObject.SetActive(false);
					}

					onProgress?.Invoke(0.9f);
				},
				ctx =>
				{
					if (completed) return;
					completed = true;
					loadedContext = ctx;
					RegisterTriLibTextureSizes(ctx);
					if (ctx != null && ctx.RootGameObject != null)
					{
						ctx.RootGameObject.SetActive(true);
					}

					onProgress?.Invoke(1f);
					tcs.TrySetResult(ctx);
				},
				(ctx, progress) =>
				{
					if (completed) return;
					// Treat load+materials as one continuous progress bar: load reports first (0–0.9),
					// materials then fill the rest (0.9–1.0).
					onProgress?.Invoke(Mathf.Clamp01(progress * 0.9f));
				},
				error =>
				{
					if (completed) return;
					completed = true;
					tcs.TrySetException(new Exception(error != null ? error.ToString() : "TriLib remote loading error."));
				},
				wrapper,
				_loaderOptions,
				null,
				extensionHint,
				isZipDownload);

			// The TriLib load is cancelled in the same way as in LoadLocalAsync.
			await tcs.Task.AttachExternalCancellation(cancellationToken);

			// Same as LoadLocalAsync — must happen before the rotation is applied by the caller.
			PrepareLoadedHierarchyForViewer(wrapper);
			var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var normalized);

			return new ModelLoadResult
			{
				Wrapper = wrapper,
				HasBounds = hasBounds,
				Bounds = normalized,
				Context = loadedContext
			};
		}
		catch
		{
			if (wrapper != null)
				UnityEngine.Object.Destroy(wrapper);
			throw;
		}
	}

	/// <summary>
	/// SetParent with worldPositionStays false, plus the identity local transform, makes the
	/// wrapper match the parent exactly; a null parent puts it at the scene root.
	/// </summary>
	private GameObject CreateWrapper(string wrapperName, Transform parent)
	{
		GameObject wrapper = new GameObject(wrapperName);
		wrapper.transform.SetParent(parent, false);
		wrapper.transform.localPosition = Vector3.zero;
		wrapper.transform.localRotation = Quaternion.identity;
		wrapper.transform.localScale = Vector3.one;
		return wrapper;
	}

	private string GetExtensionWithoutDot(string pathOrUrl)
	{
		if (string.IsNullOrWhiteSpace(pathOrUrl)) return null;

		try
		{
			if (Uri.TryCreate(pathOrUrl, UriKind.Absolute, out var uri))
			{
				var ext = Path.GetExtension(uri.AbsolutePath ?? string.Empty);
				if (!string.IsNullOrWhiteSpace(ext))
					return ext.TrimStart('.').ToLowerInvariant();
			}
		}
		catch { }

		var fallback = Path.GetExtension(pathOrUrl);
		if (!string.IsNullOrWhiteSpace(fallback))
			return fallback.TrimStart('.').ToLowerInvariant();

		return null;
	}

	private void ApplyRemoteModelRequestHeaders(UnityWebRequest request)
	{
		if (request == null) return;
		request.SetRequestHeader("User-Agent", "UnityClient");
	}

	/// <summary>
	/// Reads the whole response into memory. Any non-success result throws with the request error,
	/// and cancellation stops the await through WithCancellation.
	/// </summary>
	private async UniTask<byte[]> DownloadRawBytesAsync(string url, System.Threading.CancellationToken cancellationToken)
	{
		using var request = UnityWebRequest.Get(url);
		ApplyRemoteModelRequestHeaders(request);
		await request.SendWebRequest().WithCancellation(cancellationToken);
		if (request.result != UnityWebRequest.Result.Success)
			throw new Exception($"Failed to download GLB '{url}': {request.error}");
		return request.downloadHandler.data;
	}

	private void ConfigureLegacyAnimations()
	{
		_loaderOptions.EnforceAnimatorWithLegacyAnimations = true;
		_loaderOptions.AutomaticallyPlayLegacyAnimations = true;
	}

	private void ApplyConfig(GameGeneralConfig config)
	{
		if (config == null)
			return;

		_loaderOptions.UseCoroutines = config.modelTriLibUseCoroutines;
		// Values of zero or below become 1 ms.
		_loaderOptions.MaxCoroutineDelayInMS = Math.Max(1, config.modelTriLibMaxCoroutineDelayInMS);
	}

	private void OnTriLibError(IContextualizedError error)
	{
		Debug.LogError($"[ModelAssetLoader] TriLib load error: {error}");
	}

	// -- glTF/GLB pipeline (glTFast) ---------------------------------

	private static bool IsGltfExtension(string ext) =>
		string.Equals(ext, "glb", StringComparison.OrdinalIgnoreCase) ||
		string.Equals(ext, "gltf", StringComparison.OrdinalIgnoreCase);

	private async UniTask<ModelLoadResult> LoadGltfAsync(
		string remoteUrl,
		string localPath,
		string wrapperName,
		Transform parent,
		Action<float> onProgress = null,
		System.Threading.CancellationToken cancellationToken = default,
		string extensionOverride = null)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// extensionOverride lets a remote URL with no extension in its path still be routed by the
		// caller's resolved extension.
		var ext = extensionOverride ?? GetExtensionWithoutDot(localPath ?? remoteUrl);

		// GLB (binary): read the bytes ourselves so the custom extras chunk can be stripped
		// before they are fed to glTFast.
		if (string.Equals(ext, "glb", StringComparison.OrdinalIgnoreCase))
		{
			byte[] glbBytes;
			// Only local GLBs get a preview read from their bytes; the finally hides the overlay
			// whether the load succeeds or throws.
			if (localPath != null)
			{
				glbBytes = File.ReadAllBytes(localPath);
				var thumb = SceneContainer.ReadPreview(glbBytes);
				if (thumb != null) PreviewOverlay.Show(thumb);
			}
			else glbBytes = await DownloadRawBytesAsync(remoteUrl, cancellationToken);
			try { return await LoadGltfFromBytesAsync(glbBytes, wrapperName, parent, onProgress, cancellationToken); }
			finally { PreviewOverlay.Hide(); }
		}

		var wrapper = CreateWrapper(wrapperName, parent);
		var importLogger = new CollectingLogger();
		var gltf = new GltfImport(logger: importLogger);
		try
		{
			onProgress?.Invoke(0f);

			byte[] gltfBytes = null;
			bool ok;
			if (localPath != null)
			{
				gltfBytes = File.ReadAllBytes(localPath);
				// The file URI is passed so that relative buffer and image references next to the
				// .gltf can be resolved.
				ok = await gltf.Load(gltfBytes, new Uri(Path.GetFullPath(localPath)), null, cancellationToken);
			}
			else
			{
				ok = await gltf.Load(remoteUrl, null, cancellationToken);
			}
			if (!ok)
			{
				throw new Exception($"glTFast failed to load glTF/GLB: {localPath ?? remoteUrl}.{FormatGltfLog(importLogger)}");
			}
			// gltfBytes stays null for remote .gltf loads.
			GltfMaterialDefaults.Apply(gltf, gltfBytes);
			cancellationToken.ThrowIfCancellationRequested();
			onProgress?.Invoke(0.9f);

			if (!await gltf.InstantiateMainSceneAsync(wrapper.transform, cancellationToken))
			{
				throw new Exception($"glTFast failed to instantiate glTF/GLB scene: {localPath ?? remoteUrl}");
			}

			// On success gltf is not disposed here; it is handed to a GltfImportHandle on the
			// wrapper.
			wrapper.AddComponent<GltfImportHandle>().Bind(gltf);

			PrepareLoadedHierarchyForViewer(wrapper);
			var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var normalized);
			onProgress?.Invoke(1f);

			return new ModelLoadResult
			{
				Wrapper = wrapper,
				HasBounds = hasBounds,
				Bounds = normalized,
				Context = null
			};
		}
		catch
		{
			// Dispose releases whatever the partial import created before the wrapper is
			// destroyed.
			gltf.Dispose();
			if (wrapper != null)
				UnityEngine.Object.Destroy(wrapper);
			throw;
		}
	}

	/// <summary>Import a model from an in-memory stream.
	/// When <paramref name="inMemoryTextures"/> has entries they take priority over on-disk
	/// texture references via <see cref="InMemoryTextureMapper"/>.</summary>
	public async UniTask<ModelLoadResult> LoadFromStreamAsync(
		Stream stream,
		string filename,
		string fileExtension,
		bool isZipFile,
		Dictionary<string, byte[]> inMemoryTextures,
		string wrapperName,
		Transform parent,
		Action<float> onProgress = null,
		System.Threading.CancellationToken cancellationToken = default)
	{
		// A null stream returns null. The stream is never disposed here, so the caller keeps
		// ownership.
		if (stream == null) return null;
		cancellationToken.ThrowIfCancellationRequested();

		if (IsGltfExtension(fileExtension))
		{
			byte[] gltfBytes;
			using (var ms = new MemoryStream())
			{
				// Copies from the stream's current position to its end.
				stream.CopyTo(ms);
				gltfBytes = ms.ToArray();
			}
			return await LoadGltfFromBytesAsync(gltfBytes, wrapperName, parent, onProgress, cancellationToken);
		}

		// Register the in-memory texture mapper so textures embedded in the container
		// are served before TriLib falls back to disk lookups.
		if (inMemoryTextures != null && inMemoryTextures.Count > 0)
		{
			var mapper = ScriptableObject.CreateInstance<InMemoryTextureMapper>();
			mapper.Files = inMemoryTextures;
			// The mapper is set on the shared options only for this load; the finally resets it to
			// null.
			_loaderOptions.TextureMappers = new TextureMapper[] { mapper };
		}
		else
		{
			_loaderOptions.TextureMappers = null;
		}

		var wrapper = CreateWrapper(wrapperName, parent);
		AssetLoaderContext loadedContext = null;

		try
		{
			onProgress?.Invoke(0f);
			var tcs = new UniTaskCompletionSource<AssetLoaderContext>();
			bool completed = false;

			using var cancellationRegistration = cancellationToken.Register(() =>
			{
				if (completed) return;
				completed = true;
				tcs.TrySetException(new OperationCanceledException(cancellationToken));
			});

			Action<AssetLoaderContext> onLoad = ctx =>
			{
				if (completed) return;
				loadedContext = ctx;
				if (ctx != null && ctx.RootGameObject != null)
				{
					ctx.RootGameObject.SetActive(false);
				}

				onProgress?.Invoke(0.9f);
			};
			Action<AssetLoaderContext> onMaterials = ctx =>
			{
				if (completed) return;
				completed = true;
				loadedContext = ctx;
				RegisterTriLibTextureSizes(ctx);
				if (ctx != null && ctx.RootGameObject != null)
				{
					ctx.RootGameObject.SetActive(true);
				}

				onProgress?.Invoke(1f);
				tcs.TrySetResult(ctx);
			};
			Action<AssetLoaderContext, float> onProgressCb = (ctx, progress) =>
			{
				if (completed) return;
				onProgress?.Invoke(Mathf.Clamp01(progress * 0.9f));
			};
			Action<IContextualizedError> onError = error =>
			{
				if (completed) return;
				completed = true;
				tcs.TrySetException(new Exception(error != null ? error.ToString() : "TriLib loading error."));
			};

			// Zip streams go to the zip loader. For plain streams, a blank extension is passed as
			// null.
			if (isZipFile)
			{
				AssetLoaderZip.LoadModelFromZipStream(
					stream,
					onLoad,
					onMaterials,
					onProgressCb,
					onError,
					wrapper,
					_loaderOptions);
			}
			else
			{
				AssetLoader.LoadModelFromStream(
					stream,
					filename,
					string.IsNullOrWhiteSpace(fileExtension) ? null : fileExtension,
					onLoad,
					onMaterials,
					onProgressCb,
					onError,
					wrapper,
					_loaderOptions);
			}

			await tcs.Task.AttachExternalCancellation(cancellationToken);

			PrepareLoadedHierarchyForViewer(wrapper);
			var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var normalized);

			return new ModelLoadResult
			{
				Wrapper = wrapper,
				HasBounds = hasBounds,
				Bounds = normalized,
				Context = loadedContext
			};
		}
		catch
		{
			if (wrapper != null)
				UnityEngine.Object.Destroy(wrapper);
			throw;
		}
		finally
		{
			// Always clear the mapper to avoid leaking container texture bytes.
			_loaderOptions.TextureMappers = null;
		}
	}

	/// <summary>
	/// Takes each texture's size from ByteData, or else from Stream.Length, treating a throwing
	/// Length as 0. Textures of zero size are skipped, and each size is registered under up to
	/// three names.
	/// </summary>
	private static void RegisterTriLibTextureSizes(AssetLoaderContext ctx)
	{
		if (ctx == null || ctx.LoadedTextures == null) return;
		foreach (var kvp in ctx.LoadedTextures)
		{
			var tl = kvp.Value;
			if (tl == null) continue;
			long bytes = tl.ByteData != null ? tl.ByteData.Length : 0;
			if (bytes <= 0)
			{
				try { bytes = tl.Stream != null ? tl.Stream.Length : 0; } catch { bytes = 0; }
			}
			if (bytes > 0)
			{
				// Register under the Unity texture name and all path keys.
				var unityTex = tl.UnityTexture;
				ModelImageSizes.Register(bytes,
					unityTex != null ? unityTex.name : null,
					kvp.Key != null ? kvp.Key.Filename : null,
					kvp.Key != null ? kvp.Key.ResolvedFilename : null);
			}
		}
	}

	/// <summary>
	/// For example, logged items "a" and "b" give " | a | b". With nothing logged the result is
	/// empty, so the error message just ends at the period.
	/// </summary>
	private static string FormatGltfLog(CollectingLogger logger)
	{
		var sb = new System.Text.StringBuilder();
		var items = logger?.Items;
		if (items != null)
			foreach (var item in items)
				sb.Append(" | ").Append(item);
		return sb.ToString();
	}

	private async UniTask<ModelLoadResult> LoadGltfFromBytesAsync(
		byte[] data,
		string wrapperName,
		Transform parent,
		Action<float> onProgress = null,
		System.Threading.CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Project containers are built by the project importer rather than as a single model.
		if (SceneContainer.IsProject(data))
		{
			// Project containers return whatever the importer builds, and none of the steps below
			// run for them.
			return await ViewerProjectImporter.BuildAsync(data, this, wrapperName, parent, cancellationToken);
		}

		// Record embedded image sizes before glTFast consumes the buffer.
		ModelImageSizes.RegisterFromGlb(data);

		var wrapper = CreateWrapper(wrapperName, parent);
		var importLogger = new CollectingLogger();
		var gltf = new GltfImport(logger: importLogger);
		try
		{
			onProgress?.Invoke(0f);
			// Unlock runs before chunk extraction, so TryExtract and Strip see the unlocked bytes.
			data = SceneContainer.Unlock(data);

			// GLBs may carry a custom extras chunk glTFast flags as unknown —
			// pull it out and strip it from the data before loading.
			byte[] sceneExtras = null;
			byte[] loadData = data;
			// The same chunk type is used for extraction and stripping. When the chunk is absent,
			// sceneExtras stays null and data is loaded unchanged.
			if (GlbChunkUtil.TryExtract(data, 0x30545845u, out var extracted))
			{
				sceneExtras = extracted;
				loadData = GlbChunkUtil.Strip(data, 0x30545845u);
			}

			var ok = await gltf.Load(loadData, null, null, cancellationToken);
			if (!ok)
			{
				throw new Exception($"glTFast failed to load glTF/GLB from bytes.{FormatGltfLog(importLogger)}");
			}
			// Material defaults get the same stripped bytes that glTFast loaded.
			GltfMaterialDefaults.Apply(gltf, loadData);
			cancellationToken.ThrowIfCancellationRequested();
			onProgress?.Invoke(0.9f);

			if (!await gltf.InstantiateMainSceneAsync(wrapper.transform, cancellationToken))
			{
				throw new Exception("glTFast failed to instantiate glTF/GLB scene from bytes.");
			}

			wrapper.AddComponent<GltfImportHandle>().Bind(gltf);

			PrepareLoadedHierarchyForViewer(wrapper);
			var hasBounds = ModelBoundsUtility.NormalizeWrapperToOrigin(wrapper, out var normalized);
			onProgress?.Invoke(1f);

			return new ModelLoadResult
			{
				Wrapper = wrapper,
				HasBounds = hasBounds,
				Bounds = normalized,
				Context = null,
				SceneExtras = sceneExtras
			};
		}
		catch
		{
			gltf.Dispose();
			if (wrapper != null)
				UnityEngine.Object.Destroy(wrapper);
			throw;
		}
	}
}
