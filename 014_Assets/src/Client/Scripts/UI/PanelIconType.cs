// The icon a PanelService dialog shows (mapped to a sprite in PanelService's icon map; None shows none).
public enum PanelIconType
{
    None = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
    Question = 4,
    ConfirmationQuestion = 5,
}
