/*
 * Turns one or more Unity GameObject hierarchies into a single binary glTF (GLB) byte array using
 * glTFast, and gathers the exporter's log messages into one string. The two short overloads use
 * defaults: no Draco compression, JPG quality 60, and every component type. The full overload
 * builds the settings, adds all roots as one scene, and saves to memory.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GLTFast;
using GLTFast.Export;
using GLTFast.Logging;
using UnityEngine;

/// <summary>
/// Bytes is left null unless saving succeeds; Log is set on every path.
/// </summary>
public class GlbExportResult
{
    public byte[] Bytes;
    public string Log;
}

public static class GlbExporter
{
    public static Task<GlbExportResult> ExportAsync(GameObject root,
        CancellationToken cancellationToken = default)
    {
        // A null root becomes a null array, which the full overload reports as "no roots to
        // export".
        return ExportAsync(root != null ? new[] { root } : null, false, 60, false, cancellationToken);
    }

    public static Task<GlbExportResult> ExportAsync(GameObject[] roots,
        CancellationToken cancellationToken = default)
    {
        return ExportAsync(roots, false, 60, false, cancellationToken);
    }

    public static async Task<GlbExportResult> ExportAsync(GameObject[] roots,
        bool draco, int jpgQuality, bool meshesOnly,
        CancellationToken cancellationToken = default)
    {
        var result = new GlbExportResult();
        if (roots == null || roots.Length == 0)
        {
            result.Log = "no roots to export";
            return result;
        }

        var logger = new CollectingLogger();
        // Binary format with images in the main buffer keeps all output in one stream; jpgQuality
        // 0 clamps to 1 and 150 to 100.
        var settings = new ExportSettings
        {
            Format = GltfFormat.Binary,
            ImageDestination = ImageDestination.MainBuffer,
            JpgQuality = Mathf.Clamp(jpgQuality, 1, 100)
        };
        if (draco)
        {
            settings.Compression = Compression.Draco;
            settings.DracoSettings = new DracoExportSettings();
        }
        if (meshesOnly)
        {
            settings.ComponentMask = ComponentType.Mesh;
        }
        var export = new GameObjectExport(settings, logger: logger);
        // A false result is only logged; saving still runs.
        bool added = export.AddScene(roots, "scene");

        using (var stream = new MemoryStream())
        {
            bool ok = await export.SaveToStreamAndDispose(stream, cancellationToken);
            if (ok) result.Bytes = stream.ToArray();

            var sb = new StringBuilder();
            // Yields text such as "added=True ok=False | " followed by each logger item.
            sb.Append("added=").Append(added).Append(" ok=").Append(ok);
            if (logger.Items != null)
            {
                foreach (var item in logger.Items) sb.Append(" | ").Append(item);
            }
            result.Log = sb.ToString();
        }
        return result;
    }
}
