using TMPro;
using UnityEngine;

/// <summary>
/// Catalog of built-in use-label backgrounds and fonts, loaded from
/// Resources/UseLabelStyleCatalog. Resolves sprites by builtin id and fonts
/// by plain TMP font name.
/// </summary>
public class UseLabelStyleCatalog : ScriptableObject
{
    public Sprite[] Sprites;
    public TMP_FontAsset[] Fonts;

    private static UseLabelStyleCatalog _loaded;
    /// <summary>
    /// Set after the first lookup, so a missing asset is not searched for again on every call.
    /// </summary>
    private static bool _tried;

    /// <summary>The loaded catalog asset, or null if it isn't present.</summary>
    public static UseLabelStyleCatalog Load()
    {
        if (_loaded == null && !_tried)
        {
            _tried = true;
            _loaded = Resources.Load<UseLabelStyleCatalog>("UseLabelStyleCatalog");
        }
        return _loaded;
    }

    /// <summary>builtin:<name> resolution.</summary>
    public static Sprite FindSprite(string builtinId)
    {
        var cat = Load();
        if (cat == null || cat.Sprites == null || string.IsNullOrEmpty(builtinId))
            return null;
        // Both "builtin:name" and a bare "name" resolve. Names match case-sensitively, and the
        // first match wins.
        string name = builtinId.StartsWith(BuiltinPrefix) ? builtinId.Substring(BuiltinPrefix.Length) : builtinId;
        for (int i = 0; i < cat.Sprites.Length; i++)
            if (cat.Sprites[i] != null && cat.Sprites[i].name == name)
                return cat.Sprites[i];
        return null;
    }

    /// <summary>Plain TMP font name resolution.</summary>
    public static TMP_FontAsset FindFont(string name)
    {
        var cat = Load();
        if (cat == null || cat.Fonts == null || string.IsNullOrEmpty(name))
            return null;
        // Null entries are skipped. With duplicate names, the first font in the array wins.
        for (int i = 0; i < cat.Fonts.Length; i++)
            if (cat.Fonts[i] != null && cat.Fonts[i].name == name)
                return cat.Fonts[i];
        return null;
    }

    public const string BuiltinPrefix = "builtin:";
}
