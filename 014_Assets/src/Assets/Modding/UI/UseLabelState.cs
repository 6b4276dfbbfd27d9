using UnityEngine;

// The undo snapshot: a plain-data value type UseLabelCommand copies onto the target for undo/redo.
public struct UseLabelState
{
    public bool Present;          // UseLabel exists on the object at all
    public string Text;
    public float FontSize;
    public float LabelSize;
    public Color Color;
    public int Source;            // LabelSource as int
    public string BgSpriteId;
    public string FontName;
    public Color TextColor;

    // Without a UseLabel on the object the snapshot holds the default style and Present stays false.
    public static UseLabelState Capture(GameObject go)
    {
        // These defaults match UseLabel's field initialisers, so undoing to an absent label and
        // redoing an add yields the stock style. Text stays null, and ApplyStyle shows the
        // placeholder for it.
        var state = new UseLabelState { FontSize = 28f, LabelSize = 1f, Color = new Color(0f, 0f, 0f, 0.85f), BgSpriteId = "", FontName = "", TextColor = Color.white };
        var u = go != null ? go.GetComponent<UseLabel>() : null;

        if (u == null) return state;

        state.Present = true;
        state.Text = u.Text;
        state.FontSize = u.TextSize;
        state.LabelSize = u.LabelSize;
        state.Color = u.PanelColor;
        state.Source = (int)u.Source;
        // Strings are immutable, so later edits on the component don't alter this snapshot.
        state.BgSpriteId = u.BgSpriteId;
        state.FontName = u.FontName;
        state.TextColor = u.TextColor;

        return state;
    }
}
