// Stand-in for glTFast's export (GLTFast.Export): writes GameObject hierarchies (meshes, transforms, base-colour materials) as GLB through SharpGLTF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GLTFast.Logging;
using SharpGLTF.Schema2;
using UnityEngine;
using NVec2 = System.Numerics.Vector2;
using NVec3 = System.Numerics.Vector3;

namespace GLTFast
{
    public enum GltfFormat { Binary }
}

namespace GLTFast.Export
{
    // Always written as GLB with images in its buffer; Draco is not available here.
    public enum ImageDestination { MainBuffer }
    [Flags] public enum Compression { Draco = 1 }
    [Flags] public enum ComponentType { Mesh = 1, All = ~0 }
    public class DracoExportSettings { }

    public class ExportSettings
    {
        public GltfFormat Format;
        public ImageDestination ImageDestination;
        /// <summary>
        /// This stub never reads JpgQuality, because UseMaterial always encodes textures as PNG;
        /// glTFast applies this quality setting to the textures it writes as JPEG.
        /// </summary>
        public int JpgQuality = 90;
        public Compression Compression;
        public DracoExportSettings DracoSettings;
        public ComponentType ComponentMask = ComponentType.All;
    }

    public class GameObjectExport
    {
        readonly ExportSettings settings;
        readonly ICodeLogger logger;
        readonly ModelRoot model = ModelRoot.CreateModel();
        readonly Dictionary<UnityEngine.Mesh, SharpGLTF.Schema2.Mesh> meshes = new Dictionary<UnityEngine.Mesh, SharpGLTF.Schema2.Mesh>();
        readonly Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material> materials = new Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material>();

        public GameObjectExport(ExportSettings exportSettings = null, ICodeLogger logger = null)
        {
            settings = exportSettings ?? new ExportSettings();
            this.logger = logger;
            if ((settings.Compression & Compression.Draco) != 0) logger?.Warning("Draco compression is not available; meshes are written uncompressed.");
        }

        public bool AddScene(GameObject[] gameObjects, string name = null)
        {
            if (gameObjects == null) return false;
            var scene = model.UseScene(name ?? "Scene");
            bool any = false;
            foreach (var go in gameObjects)
                if (go != null && go.activeInHierarchy) { AddNode(go.transform, scene.CreateNode(go.name)); any = true; }
            return any;
        }

        public async Task<bool> SaveToStreamAndDispose(Stream stream, CancellationToken cancellationToken = default)
        {
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                model.MergeBuffers();
                model.WriteGLB(stream);
                return true;
            }
            catch (Exception e) { logger?.Error(e.Message); return false; }
        }

        void AddNode(Transform t, Node node)
        {
            var p = t.localPosition; var r = t.localRotation; var s = t.localScale;
            node.LocalTransform = new SharpGLTF.Transforms.AffineTransform(new NVec3(s.x, s.y, s.z), new System.Numerics.Quaternion(r.x, -r.y, -r.z, r.w), new NVec3(-p.x, p.y, p.z));
            var filter = t.GetComponent<MeshFilter>();
            var renderer = t.GetComponent<MeshRenderer>();
            // Only meshes are written, so cameras and lights never reach the file even when the
            // mask allows them; glTFast also exports cameras and lights when the component mask
            // includes them.
            if ((settings.ComponentMask & ComponentType.Mesh) != 0 && filter != null && filter.sharedMesh != null)
                node.Mesh = UseMesh(filter.sharedMesh, renderer != null ? renderer.sharedMaterials : null);
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.gameObject.activeSelf) AddNode(c, node.CreateNode(c.name));
            }
        }

        SharpGLTF.Schema2.Mesh UseMesh(UnityEngine.Mesh um, UnityEngine.Material[] mats)
        {
            if (meshes.TryGetValue(um, out var gm)) return gm;
            gm = model.CreateMesh(um.name);
            meshes[um] = gm;
            var v = um.vertices; var n = um.normals; var uv = um.uv;
            var pos = Accessor(Floats(v, x => new[] { -x.x, x.y, x.z }), v.Length, DimensionType.VEC3, BufferMode.ARRAY_BUFFER);
            var nrm = n != null && n.Length == v.Length ? Accessor(Floats(n, x => new[] { -x.x, x.y, x.z }), n.Length, DimensionType.VEC3, BufferMode.ARRAY_BUFFER) : null;
            var tex = uv != null && uv.Length == v.Length ? Accessor(Floats(uv, x => new[] { x.x, 1f - x.y }), uv.Length, DimensionType.VEC2, BufferMode.ARRAY_BUFFER) : null;
            for (int sm = 0; sm < Math.Max(1, um.subMeshCount); sm++)
            {
                var tris = um.GetTriangles(sm);
                if (tris == null || tris.Length == 0) continue;
                var idx = new byte[tris.Length * 4];
                for (int i = 0; i < tris.Length; i += 3)
                {
                    BitConverter.TryWriteBytes(new Span<byte>(idx, i * 4, 4), (uint)tris[i]);
                    BitConverter.TryWriteBytes(new Span<byte>(idx, i * 4 + 4, 4), (uint)tris[i + 2]);
                    BitConverter.TryWriteBytes(new Span<byte>(idx, i * 4 + 8, 4), (uint)tris[i + 1]);
                }
                var prim = gm.CreatePrimitive();
                prim.SetVertexAccessor("POSITION", pos);
                if (nrm != null) prim.SetVertexAccessor("NORMAL", nrm);
                if (tex != null) prim.SetVertexAccessor("TEXCOORD_0", tex);
                var ia = model.CreateAccessor();
                ia.SetIndexData(model.UseBufferView(idx, 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER), 0, tris.Length, IndexEncodingType.UNSIGNED_INT);
                prim.SetIndexAccessor(ia);
                var um2 = mats != null && sm < mats.Length ? mats[sm] : null;
                if (um2 != null) prim.Material = UseMaterial(um2);
            }
            return gm;
        }

        Accessor Accessor(byte[] data, int count, DimensionType dim, BufferMode mode)
        {
            var a = model.CreateAccessor();
            a.SetVertexData(model.UseBufferView(data, 0, null, 0, mode), 0, count, new SharpGLTF.Memory.AttributeFormat(dim, EncodingType.FLOAT, false));
            return a;
        }

        static byte[] Floats<T>(T[] items, Func<T, float[]> f)
        {
            var list = new List<byte>();
            foreach (var it in items) foreach (var x in f(it)) list.AddRange(BitConverter.GetBytes(x));
            return list.ToArray();
        }

        SharpGLTF.Schema2.Material UseMaterial(UnityEngine.Material um)
        {
            if (materials.TryGetValue(um, out var gm)) return gm;
            gm = model.CreateMaterial(um.name);
            materials[um] = gm;
            gm.InitializePBRMetallicRoughness();
            var c = um.color;
            var ch = gm.FindChannel("BaseColor").Value;
            ch.Color = new System.Numerics.Vector4(c.r, c.g, c.b, c.a);
            if (um.mainTexture is Texture2D t2)
            {
                var png = t2.EncodeToPNG();
                if (png != null && png.Length > 0) ch.SetTexture(0, model.UseImage(new SharpGLTF.Memory.MemoryImage(png)), null, SharpGLTF.Schema2.TextureWrapMode.REPEAT, SharpGLTF.Schema2.TextureWrapMode.REPEAT, TextureMipMapFilter.DEFAULT, TextureInterpolationFilter.DEFAULT);
            }
            return gm;
        }
    }
}
