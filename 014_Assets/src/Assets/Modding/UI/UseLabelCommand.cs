using UnityEngine;

// Use-label edit — adds, removes or rewrites the object's UseLabel component from before/after snapshots.
// A missing component is added on apply; a snapshot without Present removes it.
public class UseLabelCommand : IEditorCommand
{
    readonly GameObject _go;
    readonly UseLabelState _before;
    UseLabelState _after;

    public UseLabelCommand(GameObject go, UseLabelState before, UseLabelState after)
    {
        _go = go;
        _before = before;
        _after = after;
    }

    public void Undo() => Apply(_before);

    public void Redo() => Apply(_after);

    // Consecutive field edits on an existing UseLabel form one command, so a streak never crosses an
    // add or remove.
    public bool TryMerge(IEditorCommand newer)
    {
        // Both commands must keep the label present from start to end, and they must target the
        // same object.
        if (newer is UseLabelCommand u && u._go == _go && _before.Present && _after.Present && u._before.Present && u._after.Present)
        {
            // _before is kept, so one Undo returns to the state before the whole streak.
            _after = u._after;
            return true;
        }

        return false;
    }

    public void Discard() { }

    void Apply(UseLabelState s)
    {
        if (_go == null) return;

        var u = _go.GetComponent<UseLabel>();

        if (!s.Present)
        {
            if (u != null)
            {
                u.RemoveLabel();
                // RemoveLabel runs first so the label disappears now, because destroying the
                // component is deferred.
                UnityEngine.Object.Destroy(u);
            }

            return;
        }

        if (u == null) u = _go.AddComponent<UseLabel>();

        u.Text = s.Text;
        u.TextSize = s.FontSize;
        u.LabelSize = s.LabelSize;
        u.PanelColor = s.Color;
        // Source travels through the snapshot as an int.
        u.Source = (LabelSource)s.Source;
        // A null id or font name becomes empty, which means a flat panel or the default font.
        u.BgSpriteId = s.BgSpriteId ?? "";
        u.FontName = s.FontName ?? "";
        u.TextColor = s.TextColor;

        u.EnsureLabel();
        // A rebuilt label is left hidden, matching UseLabel.Start.
        u.SetVisible(false);
    }
}
