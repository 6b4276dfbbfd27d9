using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Compressed size (bytes) of each texture image embedded in a model, keyed by
/// the texture name the runtime sees. Sizes are read straight out of a GLB's
/// own JSON "images" + "bufferViews" tables.
/// </summary>
public static class ModelImageSizes
{
    private const uint GlbMagic = 0x46546C67;   // "glTF"
    private const uint ChunkJson = 0x4E4F534A;  // "JSON"
    private const int MaxEntries = 512;         // bound since entries accumulate per loaded model

    /// <summary>
    /// Keys pass through Normalize and are lowercased, so lookups ignore case even with the ordinal
    /// comparer.
    /// </summary>
    private static readonly Dictionary<string, long> Sizes =
        new Dictionary<string, long>(StringComparer.Ordinal);

    // JsonUtility can't bind top-level arrays, so model the JSON as plain
    // classes holding only the fields we read (unknown fields are ignored).
    [Serializable] private class GltfRoot
    {
        public GltfImage[] images;
        public GltfBufferView[] bufferViews;
    }

    [Serializable] private class GltfImage
    {
        public string name;
        public string uri;
        public int bufferView = -1;
    }

    [Serializable] private class GltfBufferView
    {
        public int byteLength;
    }

    /// <summary>
    /// Reads a GLB byte blob and records each image's compressed size —
    /// bufferView byteLength for embedded images, base64-decoded length for
    /// data URIs — under its GLTF image name. Safe to call with any bytes:
    /// returns silently when the file is not glTF-binary or has no images.
    /// </summary>
    public static void RegisterFromGlb(byte[] glb)
    {
        // Any parse error is logged and swallowed, and whatever was registered before the error is
        // kept.
        try
        {
            var json = ExtractJsonChunk(glb);
            if (string.IsNullOrEmpty(json)) return;
            var root = UnityEngine.JsonUtility.FromJson<GltfRoot>(json);
            if (root?.images == null) return;

            for (int i = 0; i < root.images.Length; i++)
            {
                var image = root.images[i];
                if (image == null) continue;
                long bytes = ImageByteLength(image, root.bufferViews);
                if (bytes <= 0) continue;
                Register(bytes,
                    string.IsNullOrEmpty(image.name) ? "image_" + i : image.name);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[ModelImageSizes] could not read image sizes: " + ex.Message);
        }
    }

    /// <summary>Records a texture's compressed size under the given name variants.</summary>
    public static void Register(long bytes, params string[] names)
    {
        if (bytes <= 0 || names == null) return;
        for (int i = 0; i < names.Length; i++)
        {
            var key = Normalize(names[i]);
            if (string.IsNullOrEmpty(key)) continue;
            // At 512 keys, new names are dropped but existing ones still update. Nothing is
            // evicted until Clear.
            if (Sizes.Count >= MaxEntries && !Sizes.ContainsKey(key)) continue;
            Sizes[key] = bytes;
        }
    }

    /// <summary>
    /// Looks up a texture's compressed size by runtime name. glTF names a
    /// texture with its image name plus a "_sampler" suffix that the runtime
    /// name doesn't carry, so the suffix is stripped for a second attempt.
    /// </summary>
    public static bool TryGet(string textureName, out long bytes)
    {
        bytes = 0;
        if (string.IsNullOrEmpty(textureName) || Sizes.Count == 0) return false;
        var key = Normalize(textureName);
        if (key == null) return false;
        if (Sizes.TryGetValue(key, out bytes)) return true;
        // With "wood_sampler", the second try is "wood". Requiring a position above 0 keeps a bare
        // "_sampler" from shrinking to an empty key.
        int sampler = key.LastIndexOf("_sampler", StringComparison.Ordinal);
        return sampler > 0 && Sizes.TryGetValue(key.Substring(0, sampler), out bytes);
    }

    public static void Clear() => Sizes.Clear();

    private static string Normalize(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Example: " Textures\Wood.PNG" becomes "wood". Because the cut needs dot > 0, a name
        // starting with a dot keeps it.
        string n = name.Trim().Replace('\\', '/');
        int slash = n.LastIndexOf('/');
        if (slash >= 0) n = n.Substring(slash + 1);
        int dot = n.LastIndexOf('.');
        if (dot > 0) n = n.Substring(0, dot);
        return n.ToLowerInvariant();
    }

    private static long ImageByteLength(GltfImage image, GltfBufferView[] views)
    {
        if (!string.IsNullOrEmpty(image.uri))
        {
            int comma = image.uri.IndexOf(",", StringComparison.Ordinal);
            if (comma < 0 || !image.uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                return 0;
            // This estimates from the payload after the comma: 8 characters give 6 bytes. Padding
            // isn't subtracted, so it can be up to 2 bytes high.
            return (image.uri.Length - comma - 1) * 3L / 4L; // close enough for base64
        }
        // A missing or out-of-range bufferView gives 0, and the caller skips that image.
        if (views == null || image.bufferView < 0 || image.bufferView >= views.Length) return 0;
        return Math.Max(0, views[image.bufferView].byteLength);
    }

    private static string ExtractJsonChunk(byte[] glb)
    {
        // 20 bytes is the 12-byte file header plus one 8-byte chunk header.
        if (glb == null || glb.Length < 20) return null;
        if (BitConverter.ToUInt32(glb, 0) != GlbMagic) return null;
        int offset = 12;
        while (offset + 8 <= glb.Length)
        {
            uint length = BitConverter.ToUInt32(glb, offset);
            uint type = BitConverter.ToUInt32(glb, offset + 4);
            int data = offset + 8;
            // The sum is done in long so a huge declared length can't wrap. A truncated chunk
            // yields null.
            if (length > int.MaxValue || data + (long)length > glb.Length) return null;
            if (type == ChunkJson)
                return Encoding.UTF8.GetString(glb, data, (int)length);
            // Chunks that aren't JSON are stepped over.
            offset = data + (int)length;
        }
        return null;
    }
}
