// Stand-in for TriLib's StandaloneFileBrowser (TriLibCore.SFB): a device stand-in that answers each dialog with the paths the host or a test put in Picks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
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
        // What the "user" picks in the next dialogs (file or folder paths); empty means the dialog is cancelled.
        public static List<string> Picks { get; } = new List<string>();

        static IList<ItemWithStream> Take(bool multiselect)
        {
            var names = multiselect ? Picks.ToList() : Picks.Take(1).ToList();
            Picks.Clear();
            return names.Select(n => new ItemWithStream { Name = n }).ToList();
        }

        public static IList<ItemWithStream> OpenFolderPanel(string title, string directory, bool multiselect) => Take(multiselect);

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb) => cb?.Invoke(Take(multiselect));

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<ItemWithStream> cb, Action onCancel)
        {
            var item = Take(false).FirstOrDefault();
            if (item != null && Directory.Exists(item.Name)) item.Name = Path.Combine(item.Name, defaultName);
            cb?.Invoke(item);
        }
    }
}
