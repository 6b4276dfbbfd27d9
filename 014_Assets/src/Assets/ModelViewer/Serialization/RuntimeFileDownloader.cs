/*
 * Writes a byte array to a file the user picks in a native save dialog. The dialog is
 * asynchronous, so the write happens in its callback after Download has returned.
 */
using System.IO;
using TriLibCore.SFB;
using UnityEngine;

/// <summary>
/// Saves a byte[] to disk with a NATIVE save-file dialog (StandaloneFileBrowser).
/// </summary>
public static class RuntimeFileDownloader
{
    public static void Download(string filename, byte[] bytes)
    {
        // Null or empty data returns without opening a dialog.
        if (bytes == null || bytes.Length == 0) return;

        // Only a .png extension, in any letter case, picks the PNG filter; any other name gets the
        // GLB filter.
        bool isPng = string.Equals(Path.GetExtension(filename), ".png", System.StringComparison.OrdinalIgnoreCase);
        var filters = new[]
        {
            isPng ? new ExtensionFilter("PNG image", "png") : new ExtensionFilter("glTF Binary", "glb")
        };
        CustomCursorHandler.BeginSystemCursor();
        StandaloneFileBrowser.SaveFilePanelAsync(isPng ? "Save PNG" : "Save GLB", string.Empty, filename, filters, item =>
        {
            CustomCursorHandler.EndSystemCursor();
            try
            {
                // A null item or an empty path skips the write, and write errors are logged rather
                // than thrown.
                if (item != null && !string.IsNullOrEmpty(item.Name))
                    File.WriteAllBytes(item.Name, bytes);
            }
            catch (System.Exception e) { Debug.LogError("[RuntimeFileDownloader] Save failed: " + e); }
        }, null);
    }
}
