using TMPro;
using UnityEngine;

/// <summary>
/// Whole-area wait screen for the model editor: an overlay panel that is shown while
/// work is outstanding, with an optional status message.
///
/// While <see cref="Suppressed"/> is set, the overlay is neither shown nor updated.
/// </summary>
public class BusyOverlay : MonoBehaviour
{
    public static BusyOverlay Instance;

    [SerializeField] private GameObject _root;
    [SerializeField] private TMP_Text _label;

    /// <summary>True while a dialog owns the foreground and the overlay must stay out of the way.</summary>
    public static bool Suppressed;

    private void Awake()
    {
        Instance = this;
        if (_root != null) _root.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static void Show(string message)
    {
        // While suppressed, Show neither activates the root nor changes the label. Clearing
        // Suppressed later does not show it.
        if (Instance == null || Suppressed) return;
        if (Instance._root != null) Instance._root.SetActive(true);
        if (Instance._label != null)
            Instance._label.text = string.IsNullOrEmpty(message)
                ? ModelViewLocalization.Get("model_editor.status.working", "Working…")
                : message;
    }

    public static void Progress(string message)
    {
        // Never activates the root and applies no default text, so a null message goes through
        // unchanged.
        if (Instance != null && Instance._label != null && !Suppressed) Instance._label.text = message;
    }

    public static void Hide()
    {
        // Ignores Suppressed, so the overlay can always be closed.
        if (Instance != null && Instance._root != null) Instance._root.SetActive(false);
    }
}
