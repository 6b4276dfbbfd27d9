using UnityEngine;

/// <summary>
/// Modal confirmation and info dialogs, built on the shared panel service.
/// </summary>
public static class ConfirmDialog
{
    /// <summary>
    /// Splits the message on its first '\n' into primary and additional lines — which is how
    /// these "title + description" texts are laid out.
    /// </summary>
    static void Split(string message, out string primary, out string additional)
    {
        // A null message becomes an empty primary line.
        primary = message ?? "";
        additional = null;
        // Only the first break splits the text; later breaks stay in the additional text. Example:
        // "Delete?\n This can't be undone. " gives "Delete?" and "This can't be undone.".
        // "Title\n" gives "Title" with no additional text.
        int breakIndex = primary.IndexOf('\n');
        if (breakIndex < 0) return;
        additional = primary.Substring(breakIndex + 1).Trim();
        primary = primary.Substring(0, breakIndex).Trim();
        if (additional.Length == 0) additional = null;
    }

    /// <summary>
    /// Single-button message panel, closed with its OK button.
    /// </summary>
    public static void ShowInfo(string message)
    {
        PanelService panelService = ServiceLocator.Resolve<PanelService>();
        // Without a panel service, nothing is shown.
        if (panelService == null) return;

        Split(message, out string primary, out string additional);
        panelService.OpenPanel(new PanelRequest
        {
            PrimaryMessageRaw = primary,
            AdditionalMessageRaw = additional,
            IconType = PanelIconType.Info,
            OkLabelRaw = ModelViewLocalization.Get("model_editor.dialog.ok", "OK"),
            OkCallback = () => {}
        });
    }

    /// <param name="destructive">An irreversible action; changes the panel's icon only.</param>
    public static void Show(string message, System.Action onConfirm, bool destructive = false)
    {
        PanelService panelService = ServiceLocator.Resolve<PanelService>();
        // Without a panel service, no dialog opens and onConfirm never runs.
        if (panelService == null) return;

        Split(message, out string primary, out string additional);
        panelService.OpenPanel(new PanelRequest
        {
            PrimaryMessageRaw = primary,
            AdditionalMessageRaw = additional,
            IconType = destructive ? PanelIconType.Warning : PanelIconType.ConfirmationQuestion,
            YesLabelRaw = ModelViewLocalization.Get("model_editor.dialog.confirm", "Confirm"),
            NoLabelRaw  = ModelViewLocalization.Get("model_editor.dialog.cancel",  "Cancel"),
            YesCallback = () => { onConfirm?.Invoke(); },
            NoCallback  = () => {}
        });
    }
}
