/*
 * Builds a map from tag name to color, plus a set of main tags, first from the general config and
 * then from a text file in the persistent data folder whose lines override it. Tags are matched
 * after trimming and are case-sensitive. Init clears both collections before reloading, so calling
 * it again reflects the current config and file. The lookups return the fallback or false for
 * blank or unknown tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class TagColorsService : IServiceEntry
{
    private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
    private readonly HashSet<string> _mainTags = new HashSet<string>();

    public IReadOnlyDictionary<string, Color> Colors => _colors;
    public IReadOnlyCollection<string> MainTags => _mainTags;
    public bool HasAnyMainTags => _mainTags.Count > 0;
    public string FilePath { get; private set; }

    public void Init()
    {
        var general = ServiceLocator.Resolve<GameGeneralConfig>();
        _colors.Clear();
        _mainTags.Clear();
        ApplyConfig(general != null ? general.tagColorsConfig : null);
        var fileName =
            general != null && !string.IsNullOrWhiteSpace(general.tagColorsFileName)
                ? general.tagColorsFileName.Trim()
                : "TagColors.txt";
        FilePath = Path.Combine(Application.persistentDataPath, fileName);
        ApplyFileOverrides(FilePath);
    }

    public bool IsMainTag(string tag)
    {
        var key = NormalizeKey(tag);
        return key != null && _mainTags.Contains(key);
    }

    public bool TryGetColor(string tag, out Color color)
    {
        var key = NormalizeKey(tag);
        if (key == null)
        {
            color = default;
            return false;
        }

        return _colors.TryGetValue(key, out color);
    }

    public Color GetColor(string tag, Color fallback)
    {
        return TryGetColor(tag, out var c) ? c : fallback;
    }

    public Color GetColorOrWhite(string tag)
    {
        return GetColor(tag, Color.white);
    }

    private void ApplyConfig(TagColorsConfig cfg)
    {
        if (cfg == null || cfg.entries == null)
            return;
        for (int i = 0; i < cfg.entries.Length; i++)
        {
            var entry = cfg.entries[i];
            var key = NormalizeKey(entry.Tag);
            if (key == null)
                continue;
            _colors[key] = entry.Color;
            if (entry.IsMainTag)
                _mainTags.Add(key);
        }
    }

    /// <summary>
    /// A missing file is skipped silently and an unreadable one is logged; in both cases the config
    /// values stay.
    /// </summary>
    private void ApplyFileOverrides(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return;
        if (!File.Exists(path))
            return;
        string[] lines;
        try
        {
            lines = File.ReadAllLines(path);
        }
        catch (Exception e)
        {
            Debug.LogError(
                $"TagColorsService: failed reading '{path}': {e}"
            );
            return;
        }

        for (int i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var t = line;
            // Text from the first semicolon on is a comment, so a line starting with one is
            // ignored.
            var semi = t.IndexOf(';');
            if (semi >= 0)
                t = t.Substring(0, semi);
            t = t.Trim();
            if (t.Length == 0)
                continue;


            if (!TryParseLine(t, out var tag, out var color, out var hasColor, out var mainFlag))
                continue;

            var key = NormalizeKey(tag);
            if (key == null)
                continue;

            // A tag already known from config or an earlier line keeps its main status unless the
            // line gives a flag, while a new tag with no flag becomes main. For example,
            // Forest|#00FF00 for a tag absent from config sets its color and adds it to the main
            // tags.
            var existedBefore = _colors.ContainsKey(key) || _mainTags.Contains(key);
            if (hasColor)
                _colors[key] = color;
            if (mainFlag.HasValue)
            {
                if (mainFlag.Value)
                    _mainTags.Add(key);
                else
                    _mainTags.Remove(key);
            }
            else if (!existedBefore)
            {
                _mainTags.Add(key);
            }
        }
    }

    /// <summary>
    /// Accepts tag|color|flags, where color and flags may be empty, or tag=color flags and
    /// tag:color flags, looking for '=' before ':'. A line is rejected for a blank tag, a missing
    /// separator or, in the '=' form, an empty right side. A color that fails to parse still
    /// returns true, so any flags apply.
    /// </summary>
    private static bool TryParseLine(
        string line,
        out string tag,
        out Color color,
        out bool hasColor,
        out bool? mainFlag
    )
    {
        tag = null;
        color = default;
        hasColor = false;
        mainFlag = null;

        var pipe = line.Split('|');

        if (pipe.Length < 2)
        {
            var eq = line.IndexOf('=');
            if (eq < 0)
                eq = line.IndexOf(':');
            if (eq < 0)
                return false;
            var left = line.Substring(0, eq).Trim();
            var right = line.Substring(eq + 1).Trim();
            if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
                return false;

            tag = left;
            // In this form the color must be one word with no spaces: 10, 20, 30 fails as a color,
            // and the rest is read as flags.
            var rightParts = right.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (TryParseColor(rightParts.Length > 0 ? rightParts[0] : null, out color))
                hasColor = true;
            if (rightParts.Length > 1)
                mainFlag = ParseMainFlag(string.Join(" ", rightParts, 1, rightParts.Length - 1));
            return true;
        }

        tag = pipe[0].Trim();
        var colToken = pipe[1].Trim();

        if (!string.IsNullOrWhiteSpace(colToken))
        {
            if (TryParseColor(colToken, out var c))
            {
                hasColor = true;
                color = c;
            }
        }

        if (pipe.Length >= 3)
        {
            var flags = pipe[2].Trim();
            mainFlag = ParseMainFlag(flags);
        }

        return !string.IsNullOrWhiteSpace(tag);
    }

    private static bool? ParseMainFlag(string flags)
    {
        if (string.IsNullOrWhiteSpace(flags))
            return null;

        var f = flags.Trim().ToLowerInvariant();

        // Negative words are tested first because notmain also contains main. Any other text
        // returns null, which leaves the main status to the caller's default.
        if (f.Contains("notmain") || f.Contains("secondary") || f.Contains("false"))
            return false;
        if (f.Contains("main") || f.Contains("primary") || f.Contains("true"))
            return true;
        return null;
    }

    private static bool TryParseColor(string s, out Color color)
    {
        color = default;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        s = s.Trim();


        // A leading # uses Unity's HTML color parser. Otherwise three or four comma-separated
        // integers from 0 to 255 are read as RGB(A), with alpha 255 when absent, so 255,128,0
        // gives Color32(255,128,0,255).
        if (s[0] == '#')
            return ColorUtility.TryParseHtmlString(s, out color);


        var parts = s.Split(',');
        if (parts.Length == 3 || parts.Length == 4)
        {
            if (!TryParseByte(parts[0], out var r) || !TryParseByte(parts[1], out var g) || !TryParseByte(parts[2], out var b))
                return false;

            byte a = 255;
            if (parts.Length == 4)
            {
                if (!TryParseByte(parts[3], out a))
                    return false;
            }

            color = new Color32(r, g, b, a);
            return true;
        }

        return false;
    }

    private static bool TryParseByte(string s, out byte v)
    {
        return byte.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    }

    private static string NormalizeKey(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        return s.Trim();
    }
}
