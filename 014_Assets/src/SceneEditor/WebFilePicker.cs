using System;
using System.Collections.Generic;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The shared file picker over TriLib's StandaloneFileBrowser. In a browser the dialog must open from the click
/// itself, so buttons that open it are marked with the kind of file they ask for.</summary>
public static class WebFilePicker
{
    public enum Kind { Model, Texture, Skybox }

    public static readonly string[] ModelExtensions = { "fbx", "glb", "gltf", "zip" };
    public static readonly string[] TextureExtensions = { "png", "jpg", "jpeg" };
    public static readonly string[] ModelTextureExtensions = { "png", "jpg", "jpeg", "tga", "bmp", "tif", "tiff" };

    // Outside a browser the native dialog opens from the button's own click handler: marks need no hook.
    public static void Mark(Button button, Kind kind) { }

    public static void MarkPersistentTargets(MonoBehaviour target, string method, Kind kind) { }

    public static void OpenFiles(Kind kind, string title, ExtensionFilter[] filters, bool multiselect, Action<IList<ItemWithStream>> onPicked)
    {
        StandaloneFileBrowser.OpenFilePanelAsync(title, "", filters, multiselect, items => onPicked?.Invoke(items ?? Array.Empty<ItemWithStream>()));
    }
}
