using UnityEngine;

// Launch-time preset selection driven by THIS session's request. Embedded sessions start
// Compact: the Editor scene switches the EditorMode preset, the Viewer scene sets its shell's
// initial state.

/// <summary>Applies the Compact shell for embedded sessions before default-order Start() calls run.</summary>
// -100 = before default-order MonoBehaviours (0).
[DefaultExecutionOrder(-100)]
public class SessionUiPresetApplier : MonoBehaviour
{
    private enum SceneKind { Editor, Viewer }

    [SerializeField] private SceneKind _scene;

    [Tooltip("Viewer only — the shell whose initial state becomes Compact for an Embedded " +
             "session.")]
    [SerializeField] private ViewerShellMode _viewerShell;

    /// <summary>
    /// Running at order -100 means EditorMode already holds Compact when default-order Start
    /// methods apply their gates.
    /// </summary>
    private void Start()
    {
        if (!IsEmbedded()) return;

        // Editor scene: embedded sessions run the Compact preset.
        if (_scene == SceneKind.Editor)
        {
            EditorMode.SetPreset(EditorMode.Compact);
            return;
        }

        // Without an assigned shell, a Viewer scene keeps its default state.
        if (_viewerShell != null)
            _viewerShell.SetInitialState(ViewerShellMode.State.Compact);
    }

    private static bool IsEmbedded()
    {
        // Resolve the session — never the presence of an object.
        try
        {
            var ctrl = ServiceLocator.Resolve<ModelEnterController>();
            var req = ctrl != null ? ctrl.CurrentRequest : null;
            return req != null && req.SessionKind == SessionKind.Embedded;
        }
        catch { return false; }
    }
}
