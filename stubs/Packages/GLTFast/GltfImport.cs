// Stand-in for glTFast's GltfImport (GLTFast): reads GLB/glTF through SharpGLTF and instantiates the main scene as GameObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;
using UnityEngine.Networking;
using GLTFast.Logging;

namespace GLTFast
{
    public class ImportSettings { }

    public class GltfImport : IDisposable
    {
        readonly ICodeLogger logger;
        ModelRoot model;
        GltfReader reader;

        public GltfImport(ICodeLogger logger = null) { this.logger = logger; }

        public int MaterialCount => reader?.Materials.Length ?? 0;
        public UnityEngine.Material GetMaterial(int index = 0) => reader != null && index >= 0 && index < reader.Materials.Length ? reader.Materials[index] : null;

        /// <summary>
        /// The import settings are ignored, and parsing runs to the end on the calling thread, so
        /// the task is already finished when it is returned; glTFast loads asynchronously and
        /// honours its import settings.
        /// </summary>
        public Task<bool> Load(byte[] data, Uri uri = null, ImportSettings importSettings = null, CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                model = GltfReader.Parse(data, uri);
                reader = new GltfReader(model);
                return Task.FromResult(true);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception e) { logger?.Error(e.Message); return Task.FromResult(false); }
        }

        public async Task<bool> Load(string url, ImportSettings importSettings = null, CancellationToken cancellationToken = default)
        {
            if (File.Exists(url)) return await Load(File.ReadAllBytes(url), new Uri(Path.GetFullPath(url)), importSettings, cancellationToken);
            using var request = UnityWebRequest.Get(url);
            await request.SendWebRequest().WithCancellation(cancellationToken);
            if (request.result != UnityWebRequest.Result.Success) { logger?.Error($"Download of {url} failed: {request.error}"); return false; }
            return await Load(request.downloadHandler.data, new Uri(url), importSettings, cancellationToken);
        }

        public Task<bool> InstantiateMainSceneAsync(Transform parent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (reader == null) return Task.FromResult(false);
            try { return Task.FromResult(reader.Instantiate(parent) != null); }
            catch (Exception e) { logger?.Error(e.Message); return Task.FromResult(false); }
        }

        /// <summary>
        /// Only the references are dropped here, so any meshes, materials and textures already
        /// created stay alive; glTFast's Dispose destroys the Unity resources it loaded.
        /// </summary>
        public void Dispose() { model = null; reader = null; }
    }

    // Turns a SharpGLTF model into Unity objects: glTF's right-handed axes become Unity's left-handed ones (x mirrored), v flipped.
    internal sealed class GltfReader
    {
        readonly ModelRoot model;
        public readonly UnityEngine.Material[] Materials;
        readonly UnityEngine.Mesh[] meshes;
        readonly UnityEngine.Material[][] meshMaterials;

        public GltfReader(ModelRoot model)
        {
            this.model = model;
            Materials = new UnityEngine.Material[model.LogicalMaterials.Count];
            for (int i = 0; i < Materials.Length; i++) Materials[i] = ReadMaterial(model.LogicalMaterials[i]);
            meshes = new UnityEngine.Mesh[model.LogicalMeshes.Count];
            meshMaterials = new UnityEngine.Material[meshes.Length][];
        }

        public static ModelRoot Parse(byte[] data, Uri uri, Func<string, byte[]> readRelative = null)
        {
            var settings = new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix };
            bool glb = data.Length >= 4 && data[0] == 'g' && data[1] == 'l' && data[2] == 'T' && data[3] == 'F';
            if (glb) return ModelRoot.ParseGLB(new ArraySegment<byte>(data), settings);
            ReadContext ctx = readRelative != null
                ? ReadContext.Create(name => new ArraySegment<byte>(readRelative(Uri.UnescapeDataString(name)) ?? throw new FileNotFoundException("glTF resource not found: " + name)))
                : uri != null && uri.IsFile
                ? ReadContext.CreateFromDirectory(new DirectoryInfo(Path.GetDirectoryName(uri.LocalPath)))
                : ReadContext.Create(name =>
                {
                    if (uri == null) throw new FileNotFoundException("glTF resource without a base address: " + name);
                    using var http = new HttpClient();
                    return new ArraySegment<byte>(http.GetByteArrayAsync(new Uri(uri, name)).GetAwaiter().GetResult());
                });
            return ctx.WithSettingsFrom(settings).ReadSchema2(new MemoryStream(data));
        }

        public GameObject Instantiate(Transform parent)
        {
            var scene = model.DefaultScene ?? (model.LogicalScenes.Count > 0 ? model.LogicalScenes[0] : null);
            if (scene == null) return null;
            var root = new GameObject(string.IsNullOrEmpty(scene.Name) ? "Scene" : scene.Name);
            root.transform.SetParent(parent, false);
            foreach (var n in scene.VisualChildren) AddNode(n, root.transform);
            return root;
        }

        void AddNode(Node node, Transform parent)
        {
            var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name);
            var t = go.transform;
            t.SetParent(parent, false);
            var lt = node.LocalTransform;
            if (!lt.TryDecompose(out var s, out var r, out var p)) { s = System.Numerics.Vector3.One; r = System.Numerics.Quaternion.Identity; p = System.Numerics.Vector3.Zero; }
            t.localPosition = new Vector3(-p.X, p.Y, p.Z);
            t.localRotation = new UnityEngine.Quaternion(r.X, -r.Y, -r.Z, r.W);
            t.localScale = new Vector3(s.X, s.Y, s.Z);
            if (node.Mesh != null)
            {
                int mi = node.Mesh.LogicalIndex;
                if (meshes[mi] == null) meshes[mi] = ReadMesh(node.Mesh, out meshMaterials[mi]);
                go.AddComponent<MeshFilter>().sharedMesh = meshes[mi];
                go.AddComponent<MeshRenderer>().sharedMaterials = meshMaterials[mi];
            }
            foreach (var c in node.VisualChildren) AddNode(c, t);
        }

        UnityEngine.Mesh ReadMesh(SharpGLTF.Schema2.Mesh gm, out UnityEngine.Material[] mats)
        {
            var pos = new List<Vector3>();
            var nrm = new List<Vector3>();
            var uv = new List<Vector2>();
            var subs = new List<int[]>();
            var ml = new List<UnityEngine.Material>();
            bool hasN = true, hasUv = true;
            foreach (var prim in gm.Primitives)
            {
                var pa = prim.GetVertexAccessor("POSITION");
                if (pa == null || prim.DrawPrimitiveType != SharpGLTF.Schema2.PrimitiveType.TRIANGLES) continue;
                int baseV = pos.Count;
                foreach (var v in pa.AsVector3Array()) pos.Add(new Vector3(-v.X, v.Y, v.Z));
                var na = prim.GetVertexAccessor("NORMAL");
                if (na != null) foreach (var v in na.AsVector3Array()) nrm.Add(new Vector3(-v.X, v.Y, v.Z)); else hasN = false;
                var ta = prim.GetVertexAccessor("TEXCOORD_0");
                if (ta != null) foreach (var v in ta.AsVector2Array()) uv.Add(new Vector2(v.X, 1f - v.Y)); else hasUv = false;
                var tris = new List<int>();
                foreach (var (a, b, c) in prim.GetTriangleIndices()) { tris.Add(baseV + a); tris.Add(baseV + c); tris.Add(baseV + b); }
                subs.Add(tris.ToArray());
                ml.Add(prim.Material != null ? Materials[prim.Material.LogicalIndex] : DefaultMaterial(null));
            }
            mats = ml.ToArray();
            return NewMesh(string.IsNullOrEmpty(gm.Name) ? "Mesh" + gm.LogicalIndex : gm.Name, pos, hasN ? nrm : null, hasUv ? uv : null, subs);
        }

        // A mesh from vertex lists (normals and uvs only where every vertex has one, else null) and one triangle list per sub-mesh; TriLib's OBJ reader builds its meshes here too.
        internal static UnityEngine.Mesh NewMesh(string name, List<Vector3> pos, List<Vector3> nrm, List<Vector2> uv, List<int[]> subs)
        {
            var mesh = new UnityEngine.Mesh { name = name };
            bool hasN = nrm != null && nrm.Count == pos.Count;
            if (pos.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = pos.ToArray();
            if (hasN) mesh.normals = nrm.ToArray();
            if (uv != null && uv.Count == pos.Count) mesh.uv = uv.ToArray();
            mesh.subMeshCount = subs.Count;
            for (int i = 0; i < subs.Count; i++) mesh.SetTriangles(subs[i], i);
            if (!hasN) mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static UnityEngine.Material DefaultMaterial(string name) => new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name ?? "Default" };

        /// <summary>
        /// Only the base colour and its texture are read here; glTFast also imports the other PBR
        /// properties, such as metallic-roughness, normal, occlusion and emission.
        /// </summary>
        static UnityEngine.Material ReadMaterial(SharpGLTF.Schema2.Material gm)
        {
            var m = DefaultMaterial(gm.Name ?? "Material" + gm.LogicalIndex);
            var ch = gm.FindChannel("BaseColor");
            if (ch == null) return m;
            var c = ch.Value.Color;
            m.color = new Color(c.X, c.Y, c.Z, c.W);
            var img = ch.Value.Texture?.PrimaryImage;
            if (img != null && !img.Content.IsEmpty)
            {
                var tex = new Texture2D(2, 2) { name = img.Name ?? "Texture" + img.LogicalIndex };
                tex.LoadImage(img.Content.Content.ToArray());
                m.mainTexture = tex;
            }
            return m;
        }
    }
}
