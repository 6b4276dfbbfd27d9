// Stand-in for TriLib's StandaloneFileBrowser (TriLibCore.SFB): no dialog is shown; the host's `pick` answers the next dialog
// with the files typed (a save dialog with the first), and a dialog with nothing picked comes back cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        /// <summary>
        /// Both arguments are discarded, unlike the file browser's struct, which keeps them as Name
        /// and Extensions to filter the dialog.
        /// </summary>
        public ExtensionFilter(string filterName, params string[] filterExtensions) { }
    }

    public class ItemWithStream
    {
        public string Name { get; set; }
        public Stream Stream { get; set; }
        public bool HasData => Stream != null || !string.IsNullOrWhiteSpace(Name) && (File.Exists(Name) || Directory.Exists(Name));
        public Stream OpenStream() => Stream ?? (File.Exists(Name) ? File.OpenRead(Name) : null);
    }

    public static class StandaloneFileBrowser
    {
        static string[] s_Picked = Array.Empty<string>();

        public static void StandInPick(params string[] paths) => s_Picked = paths;

        static List<ItemWithStream> TakePicked(bool multiselect)
        {
            var items = s_Picked.Take(multiselect ? s_Picked.Length : 1).Select(p => new ItemWithStream { Name = Path.GetFullPath(p) }).ToList();
            s_Picked = Array.Empty<string>();
            return items;
        }

        public static IList<ItemWithStream> OpenFolderPanel(string title, string directory, bool multiselect) => TakePicked(multiselect);

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb) => cb?.Invoke(TakePicked(multiselect));

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<ItemWithStream> cb, Action onCancel)
        {
            var picked = TakePicked(false);
            cb?.Invoke(picked.Count > 0 ? picked[0] : null);
        }
    }
}
