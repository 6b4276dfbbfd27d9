// Stand-in for TriLib's StandaloneFileBrowser (TriLibCore.SFB): no one sits at a file dialog here, so each dialog comes back cancelled.
using System;
using System.Collections.Generic;
using System.IO;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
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
        public static IList<ItemWithStream> OpenFolderPanel(string title, string directory, bool multiselect) => new List<ItemWithStream>();

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb) => cb?.Invoke(new List<ItemWithStream>());

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<ItemWithStream> cb, Action onCancel) => cb?.Invoke(null);
    }
}
