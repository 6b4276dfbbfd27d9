// Stand-in for TriLib 2 (TriLibCore): loads OBJ (read here) and GLB/glTF (through SharpGLTF) into a GameObject tree with meshes and materials; other formats report "unsupported".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Cysharp.Threading.Tasks;
using TriLibCore.Mappers;
using UnityEngine;
using UnityEngine.Networking;

namespace TriLibCore
{
    public interface IContextualizedError { }

    public class ContextualizedError : Exception, IContextualizedError
    {
        public ContextualizedError(Exception inner) : base(inner.Message, inner) { }
        public override string ToString() => Message;
    }

    public interface ITexture
    {
        string Filename { get; }
        string ResolvedFilename { get; }
    }

    public class TextureLoadingContext : ITexture
    {
        public string Filename { get; set; }
        public string ResolvedFilename { get; set; }
        public ITexture Texture => this;
        public Stream Stream;
        public byte[] ByteData;
        public Texture UnityTexture;
    }

    public class AssetLoaderOptions
    {
        public bool ReadEnabled, EnforceAnimatorWithLegacyAnimations, AutomaticallyPlayLegacyAnimations, UseCoroutines = true;
        public int MaxCoroutineDelayInMS = 16;
        public TextureMapper[] TextureMappers;
    }

    public class AssetLoaderContext
    {
        public AssetLoaderOptions Options;
        public string Filename;
        public GameObject WrapperGameObject, RootGameObject;
        public Dictionary<ITexture, TextureLoadingContext> LoadedTextures = new Dictionary<ITexture, TextureLoadingContext>();
        internal Func<string, byte[]> ReadRelative;
    }

    public class AssetUnloader : MonoBehaviour { }

    public static class AssetLoader
    {
        /// <summary>
        /// Both flags are ignored, and the result is a plain options object with this stub's field
        /// defaults, unlike TriLib, which builds an options object filled in with its own loading
        /// defaults.
        /// </summary>
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            var ctx = NewContext(path, wrapperGameObject, assetLoaderOptions, rel => { var p = Path.Combine(dir, rel.Replace('\\', '/')); return File.Exists(p) ? File.ReadAllBytes(p) : null; });
            return Run(ctx, () => File.ReadAllBytes(path), Path.GetExtension(path), onLoad, onMaterialsLoad, onProgress, onError);
        }

        public static AssetLoaderContext LoadModelFromStream(Stream stream, string filename, string fileExtension, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError,
            GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions)
        {
            var ctx = NewContext(filename, wrapperGameObject, assetLoaderOptions, _ => null);
            return Run(ctx, () => ReadAll(stream), fileExtension ?? Path.GetExtension(filename ?? ""), onLoad, onMaterialsLoad, onProgress, onError);
        }

        internal static AssetLoaderContext NewContext(string filename, GameObject wrapper, AssetLoaderOptions options, Func<string, byte[]> readRelative)
            => new AssetLoaderContext { Filename = filename, WrapperGameObject = wrapper, Options = options ?? new AssetLoaderOptions(), ReadRelative = readRelative };

        internal static byte[] ReadAll(Stream s)
        {
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Parsing and building run on the calling thread, and onLoad and onMaterialsLoad fire
        /// before this returns; TriLib loads on worker threads by default and calls back later.
        /// </summary>
        internal static AssetLoaderContext Run(AssetLoaderContext ctx, Func<byte[]> read, string extension, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError)
        {
            try
            {
                onProgress?.Invoke(ctx, 0f);
                Build(ctx, read(), (extension ?? "").TrimStart('.').ToLowerInvariant());
            }
            catch (Exception e)
            {
                if (ctx.RootGameObject != null) UnityEngine.Object.Destroy(ctx.RootGameObject);
                ctx.RootGameObject = null;
                onError?.Invoke(new ContextualizedError(e));
                return ctx;
            }
            onProgress?.Invoke(ctx, 1f);
            onLoad?.Invoke(ctx);
            onMaterialsLoad?.Invoke(ctx);
            return ctx;
        }

        static void Build(AssetLoaderContext ctx, byte[] data, string ext)
        {
            string name = Path.GetFileNameWithoutExtension(ctx.Filename ?? "Model");
            if (ext == "obj") ctx.RootGameObject = ObjReader.Read(ctx, data, name);
            else if (ext == "glb" || ext == "gltf")
            {
                var reader = new GLTFast.GltfReader(GLTFast.GltfReader.Parse(data, null, ctx.ReadRelative));
                ctx.RootGameObject = reader.Instantiate(ctx.WrapperGameObject != null ? ctx.WrapperGameObject.transform : null);
                ctx.RootGameObject.name = name;
            }
            else throw new NotSupportedException($"TriLib stand-in: unsupported model format '{ext}' ({ctx.Filename})");
            if (ctx.WrapperGameObject != null) ctx.RootGameObject.transform.SetParent(ctx.WrapperGameObject.transform, false);
            ctx.RootGameObject.AddComponent<AssetUnloader>();
        }

        // Resolves a texture named by the model: the options' texture mappers first, then files beside the model.
        internal static TextureLoadingContext LoadTexture(AssetLoaderContext ctx, string filename)
        {
            var key = ctx.LoadedTextures.Keys.FirstOrDefault(k => k.Filename == filename);
            if (key != null) return ctx.LoadedTextures[key];
            var tl = new TextureLoadingContext { Filename = filename };
            foreach (var m in ctx.Options.TextureMappers ?? Array.Empty<TextureMapper>())
            {
                if (m == null) continue;
                m.Map(tl);
                if (tl.Stream != null || tl.ByteData != null) break;
            }
            if (tl.ByteData == null && tl.Stream != null) { tl.Stream.Position = 0; tl.ByteData = ReadAll(tl.Stream); }
            if (tl.ByteData == null) { tl.ByteData = ctx.ReadRelative(filename); tl.ResolvedFilename = tl.ByteData != null ? filename : null; }
            if (tl.ByteData != null)
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(filename) };
                if (tex.LoadImage(tl.ByteData)) tl.UnityTexture = tex;
            }
            ctx.LoadedTextures[tl] = tl;
            return tl;
        }
    }

    public static class AssetLoaderZip
    {
        static readonly string[] ModelExtensions = { ".obj", ".glb", ".gltf", ".fbx", ".dae", ".3ds", ".stl", ".ply" };

        public static AssetLoaderContext LoadModelFromZipStream(Stream stream, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions)
        {
            ZipArchive zip;
            ZipArchiveEntry entry;
            try
            {
                zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
                entry = zip.Entries.Where(e => ModelExtensions.Contains(Path.GetExtension(e.Name).ToLowerInvariant()))
                    .OrderBy(e => Array.IndexOf(ModelExtensions, Path.GetExtension(e.Name).ToLowerInvariant())).FirstOrDefault()
                    ?? throw new InvalidDataException("TriLib stand-in: no model file in the zip");
            }
            catch (Exception e)
            {
                onError?.Invoke(new ContextualizedError(e));
                return AssetLoader.NewContext("model.zip", wrapperGameObject, assetLoaderOptions, _ => null);
            }
            var dir = Path.GetDirectoryName(entry.FullName)?.Replace('\\', '/') ?? "";
            var ctx = AssetLoader.NewContext(entry.Name, wrapperGameObject, assetLoaderOptions, rel =>
            {
                rel = rel.Replace('\\', '/');
                var hit = zip.GetEntry(string.IsNullOrEmpty(dir) ? rel : dir + "/" + rel)
                    ?? zip.Entries.FirstOrDefault(e => string.Equals(e.Name, Path.GetFileName(rel), StringComparison.OrdinalIgnoreCase));
                if (hit == null) return null;
                using var s = hit.Open();
                return AssetLoader.ReadAll(s);
            });
            return AssetLoader.Run(ctx, () => { using var s = entry.Open(); return AssetLoader.ReadAll(s); }, Path.GetExtension(entry.Name), onLoad, onMaterialsLoad, onProgress, onError);
        }
    }

    public static class AssetDownloader
    {
        public enum HttpRequestMethod { Get }

        /// <summary>
        /// httpRequestMethod and data are ignored, so every request is a GET with no body, unlike
        /// TriLib, whose version builds the request with the chosen method and sends the data.
        /// </summary>
        public static UnityWebRequest CreateWebRequest(string uri, HttpRequestMethod httpRequestMethod = HttpRequestMethod.Get, string data = null, int timeout = 2000)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer(), timeout = timeout };

        /// <summary>
        /// customContextData is dropped here, whereas TriLib keeps it on the loading context for
        /// the callbacks to read.
        /// </summary>
        public static void LoadModelFromUri(UnityWebRequest unityWebRequest, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions,
            object customContextData = null, string fileExtension = null, bool? isZipFile = null)
        {
            Download().Forget();
            async UniTaskVoid Download()
            {
                var name = Path.GetFileName(new Uri(unityWebRequest.url).AbsolutePath);
                await unityWebRequest.SendWebRequest();
                if (unityWebRequest.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke(new ContextualizedError(new IOException($"Download of {unityWebRequest.url} failed: {unityWebRequest.error}")));
                    return;
                }
                var stream = new MemoryStream(unityWebRequest.downloadHandler.data);
                var ext = fileExtension ?? Path.GetExtension(name);
                if (isZipFile ?? string.Equals(ext?.TrimStart('.'), "zip", StringComparison.OrdinalIgnoreCase))
                    AssetLoaderZip.LoadModelFromZipStream(stream, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions);
                else
                    AssetLoader.LoadModelFromStream(stream, name, ext, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions);
            }
        }
    }
}

namespace TriLibCore.Mappers
{
    public class TextureMapper : ScriptableObject
    {
        // Fills textureLoadingContext.Stream (or ByteData) with the texture named by textureLoadingContext.Filename when it can.
        public virtual void Map(TextureLoadingContext textureLoadingContext) { }
    }
}
