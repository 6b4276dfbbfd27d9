/*
 * Dark-theme colours: panel, raised and button backgrounds in rising greys, an active blue with a
 * translucent copy for highlights, an accent blue and grey secondary text.
 */
using UnityEngine;

/// <summary>Colours of the editor's dark UI theme.</summary>
public static class EditorUiPalette
{
    public static readonly Color PanelBg = new Color(0.16f, 0.16f, 0.18f, 1f);
    public static readonly Color RaisedBg = new Color(0.22f, 0.22f, 0.25f, 1f);
    public static readonly Color ButtonBg = new Color(0.27f, 0.27f, 0.30f, 1f);
    public static readonly Color SegmentActiveBg = new Color(0.20f, 0.45f, 0.85f, 1f);
    public static readonly Color BarHighlightBg = new Color(0.20f, 0.45f, 0.85f, 0.35f);
    public static readonly Color Accent = new Color(0.30f, 0.60f, 1f, 1f);
    public static readonly Color TextSecondary = new Color(0.70f, 0.70f, 0.74f, 1f);
}
