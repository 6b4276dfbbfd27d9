// Stand-in for Unity's Mesh (vertex and index data in managed arrays, real bounds and normals) and the UnityEngine.Rendering enums and BatchMaterialID that go with it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Lines = 3 }

    [Serializable]
    public struct BoneWeight { }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = Array.Empty<Vector3>();
        readonly List<(int[] idx, MeshTopology topo)> subs = new() { (Array.Empty<int>(), MeshTopology.Triangles) };
        readonly Dictionary<int, Array> uvs = new();
        readonly List<(string name, List<(float w, Vector3[] v, Vector3[] n, Vector3[] t)> frames)> shapes = new();
        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Always true in this stub, whereas Unity reports false for a mesh imported without
        /// Read/Write enabled.
        /// </summary>
        public bool isReadable => true;
        public Bounds bounds { get; set; }
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector4[] tangents { get; set; } = Array.Empty<Vector4>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public BoneWeight[] boneWeights { get; set; } = Array.Empty<BoneWeight>();
        public Matrix4x4[] bindposes { get; set; } = Array.Empty<Matrix4x4>();
        public Vector2[] uv { get => UV(0); set => uvs[0] = value; }
        public Vector2[] uv2 { get => UV(1); set => uvs[1] = value; }
        public Vector2[] uv3 { get => UV(2); set => uvs[2] = value; }
        /// <summary>
        /// A channel filled through SetUVs with Vector4 data is stored as a Vector4 array, so uv,
        /// uv2 and uv3 read it back as empty in this stub; Unity returns the first two components.
        /// </summary>
        Vector2[] UV(int ch) => uvs.TryGetValue(ch, out var a) && a is Vector2[] v ? (Vector2[])v.Clone() : Array.Empty<Vector2>();
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value ?? Array.Empty<Vector3>(); RecalculateBounds(); } }
        public int[] triangles { get => subs.Where(s => s.topo == MeshTopology.Triangles).SelectMany(s => s.idx).ToArray(); set { subs.Clear(); subs.Add((value ?? Array.Empty<int>(), MeshTopology.Triangles)); RecalculateBounds(); } }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count > Math.Max(1, value)) subs.RemoveAt(subs.Count - 1); while (subs.Count < value) subs.Add((Array.Empty<int>(), MeshTopology.Triangles)); }
        }
        public int blendShapeCount => shapes.Count;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = (Vector3[])inVertices.Clone();
        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(m_Vertices); }
        public void SetUVs(int channel, List<Vector4> list) => uvs[channel] = list.ToArray();
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true) => SetIndices(tris, MeshTopology.Triangles, submesh, calculateBounds);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            // An index past the last submesh grows subMeshCount here, whereas Unity logs an
            // out-of-bounds error and leaves the mesh unchanged.
            if (submesh >= subs.Count) subMeshCount = submesh + 1;
            subs[submesh] = ((int[])indices.Clone(), topology);
            if (calculateBounds) RecalculateBounds();
        }
        public int[] GetTriangles(int submesh) => subs[submesh].topo == MeshTopology.Triangles ? (int[])subs[submesh].idx.Clone() : Array.Empty<int>();
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }
        public MeshTopology GetTopology(int submesh) => subs[submesh].topo;
        public uint GetIndexCount(int submesh) => (uint)subs[submesh].idx.Length;
        public bool HasVertexAttribute(VertexAttribute attr) => attr switch
        {
            VertexAttribute.Position => m_Vertices.Length > 0,
            VertexAttribute.Normal => normals.Length > 0,
            VertexAttribute.Tangent => tangents.Length > 0,
            VertexAttribute.Color => colors.Length > 0,
            VertexAttribute.BlendWeight or VertexAttribute.BlendIndices => boneWeights.Length > 0,
            _ => uvs.TryGetValue(attr - VertexAttribute.TexCoord0, out var a) && a.Length > 0,
        };

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var (idx, topo) in subs)
            {
                if (topo != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < idx.Length; i += 3)
                {
                    var f = Vector3.Cross(m_Vertices[idx[i + 1]] - m_Vertices[idx[i]], m_Vertices[idx[i + 2]] - m_Vertices[idx[i]]);
                    n[idx[i]] += f; n[idx[i + 1]] += f; n[idx[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        internal void CopyFrom(Mesh m)
        {
            m_Vertices = (Vector3[])m.m_Vertices.Clone(); normals = m.normals; tangents = m.tangents; colors = m.colors; boneWeights = m.boneWeights; bindposes = m.bindposes;
            subs.Clear(); subs.AddRange(m.subs); uvs.Clear(); foreach (var kv in m.uvs) uvs[kv.Key] = kv.Value; bounds = m.bounds;
        }

        public string GetBlendShapeName(int shapeIndex) => shapes[shapeIndex].name;
        public int GetBlendShapeFrameCount(int shapeIndex) => shapes[shapeIndex].frames.Count;
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => shapes[shapeIndex].frames[frameIndex].w;
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var f = shapes[shapeIndex].frames[frameIndex];
            f.v?.CopyTo(deltaVertices, 0); f.n?.CopyTo(deltaNormals, 0); f.t?.CopyTo(deltaTangents, 0);
        }
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            int i = shapes.FindIndex(s => s.name == shapeName);
            if (i < 0) { shapes.Add((shapeName, new())); i = shapes.Count - 1; }
            // The delta arrays are not checked against vertexCount here, and frame weights need
            // not increase; Unity throws an ArgumentException in both cases.
            shapes[i].frames.Add((frameWeight, (Vector3[])deltaVertices?.Clone(), (Vector3[])deltaNormals?.Clone(), (Vector3[])deltaTangents?.Clone()));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, BlendWeight = 12, BlendIndices }
    public enum BlendMode { Zero, One, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public struct BatchMaterialID : IEquatable<BatchMaterialID>
    {
        public uint value;
        public bool Equals(BatchMaterialID other) => value == other.value;
        public override bool Equals(object obj) => obj is BatchMaterialID o && Equals(o);
        public override int GetHashCode() => (int)value;
    }
    public enum RenderQueue { AlphaTest = 2450 }
    public enum ShadowCastingMode { Off, On, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}
