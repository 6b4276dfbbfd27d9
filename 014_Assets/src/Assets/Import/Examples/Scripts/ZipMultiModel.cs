using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Scans a zip byte[] for model files (glb / fbx) and image files, and repacks
/// the zip with a chosen model + its sibling images (so a picked model can always
/// find its textures, regardless of which model folder was picked).
/// </summary>
public static class ZipMultiModel
{
    static readonly HashSet<string> ModelExts = new HashSet<string> { "glb", "fbx" };
    static readonly HashSet<string> ImageExts = new HashSet<string>
        { "png", "jpg", "jpeg", "tga", "bmp", "tif", "tiff" };

    public struct Entry
    {
        public string Name;       // full path inside zip
        public string Ext;        // lower-case extension, no dot
        public byte[] Bytes;
    }

    /// <summary>Lists model entries and stashes image entries (by full path) for cross-repack.</summary>
    public static (List<Entry> models, Dictionary<string, byte[]> images) Scan(byte[] zipBytes)
    {
        var models = new List<Entry>();
        var images = new Dictionary<string, byte[]>();
        // Null or empty input returns two empty collections without logging.
        if (zipBytes == null || zipBytes.Length == 0) return (models, images);

        try
        {
            using (var ms = new MemoryStream(zipBytes))
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Read))
            {
                foreach (var e in zip.Entries)
                {
                    // Directory entries have an empty Name, so they are skipped.
                    if (string.IsNullOrEmpty(e.Name)) continue; // directory entry
                    var ext = ExtOf(e.Name);
                    // Images are keyed by full path. A repeated path keeps the bytes of its last
                    // entry.
                    if (ModelExts.Contains(ext))
                        models.Add(new Entry { Name = e.FullName, Ext = ext, Bytes = ReadEntry(e) });
                    else if (ImageExts.Contains(ext))
                        images[e.FullName] = ReadEntry(e);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[ZipMultiModel] Scan failed: " + ex.Message);
            // Partial results are discarded, so a damaged zip yields empty collections rather than
            // a subset.
            models.Clear();
            images.Clear();
        }
        return (models, images);
    }

    /// <summary>Repacks [model + all images] into a fresh zip (fastest compression).</summary>
    public static byte[] Repack(string modelName, byte[] modelBytes, Dictionary<string, byte[]> images)
    {
        using (var ms = new MemoryStream())
        {
            // leaveOpen keeps ms usable. The archive must be disposed before ToArray so its
            // central directory is written first.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                Write(zip, modelName, modelBytes);
                if (images != null)
                    foreach (var kv in images)
                        Write(zip, kv.Key, kv.Value);
            }
            return ms.ToArray();
        }
    }

    static void Write(ZipArchive zip, string name, byte[] bytes)
    {
        var entry = zip.CreateEntry(name, CompressionLevel.Fastest);
        using (var s = entry.Open()) s.Write(bytes, 0, bytes.Length);
    }

    static byte[] ReadEntry(ZipArchiveEntry e)
    {
        using (var s = e.Open())
        using (var ms = new MemoryStream())
        {
            s.CopyTo(ms);
            return ms.ToArray();
        }
    }

    static string ExtOf(string name)
    {
        // Only the text after the last dot counts, lower-cased: "Car.Body.GLB" gives "glb". A name
        // with no dot gives an empty extension, which matches neither set.
        int dot = name.LastIndexOf('.');
        return dot < 0 ? string.Empty : name.Substring(dot + 1).ToLowerInvariant();
    }
}
