/*
 * Turns a readable, all-triangle mesh into a copy where no triangle shares a vertex, and tags each
 * corner with a barycentric weight in UV channel 3. TryGetOrCreate is the entry point: it returns
 * a cached copy when one exists, skips meshes that already failed, and otherwise calls
 * BuildWireframeMesh. BuildWireframeMesh copies every per-vertex attribute that matches the source
 * vertex count, then hands CopyBlendShapes a map from new vertex to source vertex so blend shape
 * deltas can follow. Built meshes stay in a static cache keyed by source mesh until ClearCache
 * destroys them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public static class ModelWireframeMeshPreprocessor
{
    /// <summary>
    /// Maps each source mesh to its built copy; the copies belong to this class and are destroyed
    /// in ClearCache.
    /// </summary>
    private static readonly Dictionary<Mesh, Mesh> Cache = new();
    /// <summary>
    /// Sources that could not be converted; they are not retried until ClearCache empties this set.
    /// </summary>
    private static readonly HashSet<Mesh> Failed = new();

    /// <summary>
    /// Returns null when the mesh is null or cannot be converted.
    /// </summary>
    public static Mesh GetOrCreate(Mesh source)
    {
        TryGetOrCreate(source, out Mesh processed);
        return processed;
    }

    public static bool TryGetOrCreate(Mesh source, out Mesh processed)
    {
        processed = null;
        if (source == null)
            return false;

        // A cached copy that Unity reports as null (destroyed) falls through and is rebuilt.
        if (Cache.TryGetValue(source, out processed) && processed != null)
            return true;

        if (Failed.Contains(source))
            return false;

        processed = BuildWireframeMesh(source);
        if (processed == null)
        {
            Failed.Add(source);
            return false;
        }

        Cache[source] = processed;
        return true;
    }

    private static Mesh BuildWireframeMesh(Mesh source)
    {
        // Returns null, and TryGetOrCreate records the failure, for an unreadable mesh, a mesh
        // with no submeshes, any submesh whose topology is not triangles, or a mesh whose
        // submeshes are all empty.
        if (!source.isReadable)
            return null;

        int submeshCount = source.subMeshCount;
        if (submeshCount <= 0)
            return null;

        var triangleSubmeshes = new List<int[]>(submeshCount);
        int totalTriangleIndices = 0;

        for (int submesh = 0; submesh < submeshCount; submesh++)
        {
            if (source.GetTopology(submesh) != MeshTopology.Triangles)
                return null;

            int[] indices = source.GetTriangles(submesh);
            if (indices == null || indices.Length == 0)
            {
                // An empty submesh keeps an empty slot so list positions still match submesh
                // indices in the second pass.
                triangleSubmeshes.Add(System.Array.Empty<int>());
                continue;
            }

            triangleSubmeshes.Add(indices);
            totalTriangleIndices += indices.Length;
        }

        if (totalTriangleIndices <= 0)
            return null;

        Vector3[] srcVertices = source.vertices;
        Vector3[] srcNormals = source.normals;
        Vector4[] srcTangents = source.tangents;
        Color[] srcColors = source.colors;
        Vector2[] srcUV0 = source.uv;
        Vector2[] srcUV1 = source.uv2;
        Vector2[] srcUV2 = source.uv3;
        BoneWeight[] srcBoneWeights = source.boneWeights;
        Matrix4x4[] srcBindPoses = source.bindposes;
        int srcVertexCount = source.vertexCount;

        // Every index gets its own vertex. A cube with 12 triangles has 36 indices, so it becomes
        // 36 vertices even if the source had 24.
        Vector3[] dstVertices = new Vector3[totalTriangleIndices];
        // An attribute is copied only when its array length equals the vertex count; otherwise its
        // destination stays null and that channel is not set.
        Vector3[] dstNormals = srcNormals != null && srcNormals.Length == srcVertexCount
            ? new Vector3[totalTriangleIndices]
            : null;
        Vector4[] dstTangents = srcTangents != null && srcTangents.Length == srcVertexCount
            ? new Vector4[totalTriangleIndices]
            : null;
        Color[] dstColors = srcColors != null && srcColors.Length == srcVertexCount
            ? new Color[totalTriangleIndices]
            : null;
        Vector2[] dstUV0 = srcUV0 != null && srcUV0.Length == srcVertexCount
            ? new Vector2[totalTriangleIndices]
            : null;
        Vector2[] dstUV1 = srcUV1 != null && srcUV1.Length == srcVertexCount
            ? new Vector2[totalTriangleIndices]
            : null;
        Vector2[] dstUV2 = srcUV2 != null && srcUV2.Length == srcVertexCount
            ? new Vector2[totalTriangleIndices]
            : null;
        BoneWeight[] dstBoneWeights = srcBoneWeights != null && srcBoneWeights.Length == srcVertexCount
            ? new BoneWeight[totalTriangleIndices]
            : null;

        var dstBary = new Vector3[totalTriangleIndices];
        // For each new vertex, the index of the source vertex it came from; CopyBlendShapes uses
        // it to remap blend shape deltas.
        var dstSourceIndices = new int[totalTriangleIndices];

        void CopyVertex(int src, int dst, Vector3 bary)
        {
            dstVertices[dst] = srcVertices[src];
            if (dstNormals != null)
                dstNormals[dst] = srcNormals[src];
            if (dstTangents != null)
                dstTangents[dst] = srcTangents[src];
            if (dstColors != null)
                dstColors[dst] = srcColors[src];
            if (dstUV0 != null)
                dstUV0[dst] = srcUV0[src];
            if (dstUV1 != null)
                dstUV1[dst] = srcUV1[src];
            if (dstUV2 != null)
                dstUV2[dst] = srcUV2[src];
            if (dstBoneWeights != null)
                dstBoneWeights[dst] = srcBoneWeights[src];
            dstBary[dst] = bary;
            dstSourceIndices[dst] = src;
        }

        int writeIndex = 0;
        var wireframeSubmeshes = new List<int[]>(submeshCount);
        for (int submesh = 0; submesh < submeshCount; submesh++)
        {
            int[] inIndices = triangleSubmeshes[submesh];
            var outIndices = new int[inIndices.Length];
            // Triangle topology makes the index count a multiple of 3, so i + 2 stays in range.
            for (int i = 0; i < inIndices.Length; i += 3)
            {
                int a = inIndices[i];
                int b = inIndices[i + 1];
                int c = inIndices[i + 2];

                // Each corner of a triangle gets one unit axis, so across a triangle the three
                // weights always add up to 1.
                CopyVertex(a, writeIndex, new Vector3(1, 0, 0));
                CopyVertex(b, writeIndex + 1, new Vector3(0, 1, 0));
                CopyVertex(c, writeIndex + 2, new Vector3(0, 0, 1));

                outIndices[i] = writeIndex;
                outIndices[i + 1] = writeIndex + 1;
                outIndices[i + 2] = writeIndex + 2;

                writeIndex += 3;
            }
            wireframeSubmeshes.Add(outIndices);
        }

        Mesh wireframeMesh = new Mesh
        {
            name = source.name + "_Wireframe"
        };

        // Past 65535 vertices the default 16-bit index format cannot address them all. Example:
        // 21846 triangles give 65538 vertices, which needs UInt32.
        if (dstVertices.Length > 65535)
            wireframeMesh.indexFormat = IndexFormat.UInt32;

        // Vertices are assigned first, because the later attribute arrays and blend shape frames
        // must match this vertex count.
        wireframeMesh.vertices = dstVertices;

        if (dstNormals != null)
            wireframeMesh.normals = dstNormals;
        else
            wireframeMesh.RecalculateNormals();

        if (dstTangents != null)
            wireframeMesh.tangents = dstTangents;
        if (dstColors != null)
            wireframeMesh.colors = dstColors;
        if (dstUV0 != null)
            wireframeMesh.uv = dstUV0;
        if (dstUV1 != null)
            wireframeMesh.uv2 = dstUV1;
        if (dstUV2 != null)
            wireframeMesh.uv3 = dstUV2;

        var baryUV = new List<Vector4>(dstBary.Length);
        for (int i = 0; i < dstBary.Length; i++)
            baryUV.Add(new Vector4(dstBary[i].x, dstBary[i].y, dstBary[i].z, 0f));
        // Channels 0 to 2 hold the copied uv, uv2 and uv3, so the barycentric weights go into
        // channel 3, with w always 0.
        wireframeMesh.SetUVs(3, baryUV);

        if (dstBoneWeights != null)
            wireframeMesh.boneWeights = dstBoneWeights;
        // Bone weights keep their original bone indices, so the source bind poses apply unchanged.
        if (srcBindPoses != null && srcBindPoses.Length > 0)
            wireframeMesh.bindposes = srcBindPoses;

        // Runs before the triangles are set but after vertices, so the delta arrays it adds line
        // up with the new vertex count.
        CopyBlendShapes(source, wireframeMesh, dstSourceIndices);

        wireframeMesh.subMeshCount = submeshCount;
        for (int submesh = 0; submesh < submeshCount; submesh++)
            wireframeMesh.SetTriangles(wireframeSubmeshes[submesh], submesh, calculateBounds: true);

        // Recomputes bounds over the whole mesh after all submeshes are in.
        wireframeMesh.RecalculateBounds();

        return wireframeMesh;
    }

    /// <summary>
    /// Adds to destination every shape and frame of source, in the same order and with the same
    /// names and weights, by reading each source delta through dstSourceIndices.
    /// </summary>
    private static void CopyBlendShapes(Mesh source, Mesh destination, int[] dstSourceIndices)
    {
        int blendShapeCount = source.blendShapeCount;
        if (blendShapeCount <= 0)
            return;

        int srcCount = source.vertexCount;
        int dstCount = dstSourceIndices.Length;

        // The source-sized read buffers and destination-sized write buffers are reused for every
        // frame. Every destination slot is rewritten each frame, so no data carries over from the
        // previous frame.
        Vector3[] frameVertices = new Vector3[srcCount];
        Vector3[] frameNormals = new Vector3[srcCount];
        Vector3[] frameTangents = new Vector3[srcCount];

        Vector3[] copiedVertices = new Vector3[dstCount];
        Vector3[] copiedNormals = new Vector3[dstCount];
        Vector3[] copiedTangents = new Vector3[dstCount];

        for (int shape = 0; shape < blendShapeCount; shape++)
        {
            string shapeName = source.GetBlendShapeName(shape);
            int frameCount = source.GetBlendShapeFrameCount(shape);

            for (int frame = 0; frame < frameCount; frame++)
            {
                float frameWeight = source.GetBlendShapeFrameWeight(shape, frame);
                source.GetBlendShapeFrameVertices(shape, frame, frameVertices, frameNormals, frameTangents);

                for (int dst = 0; dst < dstCount; dst++)
                {
                    int src = dstSourceIndices[dst];
                    copiedVertices[dst] = frameVertices[src];
                    copiedNormals[dst] = frameNormals[src];
                    copiedTangents[dst] = frameTangents[src];
                }

                destination.AddBlendShapeFrame(
                    shapeName,
                    frameWeight,
                    copiedVertices,
                    copiedNormals,
                    copiedTangents);
            }
        }
    }

    /// <summary>
    /// Destroys every built copy and forgets failures, so later calls rebuild from scratch and
    /// retry meshes that failed before.
    /// </summary>
    public static void ClearCache()
    {
        foreach (var entry in Cache)
        {
            if (entry.Value != null)
                Object.Destroy(entry.Value);
        }

        Cache.Clear();
        Failed.Clear();
    }
}
