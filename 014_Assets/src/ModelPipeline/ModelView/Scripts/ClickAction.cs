using UnityEngine;

/// <summary>
/// Legacy marker holding a click action value (None/Hide/Animate/Focus, 0..3).
/// The component disables itself when reset and has no runtime effect.
/// </summary>
public class ClickAction : MonoBehaviour
{
    public int Action;

    /// <summary>
    /// Unity calls Reset when the component is added in the editor, so new instances start
    /// disabled.
    /// </summary>
    private void Reset() => enabled = false;

    public static string[] ActionNames
    {
        get
        {
            // Built on every access, so names follow the current locale. The index matches Action,
            // 0 to 3.
            return new[]
            {
                ModelViewLocalization.Get("model_editor.interaction.action_none", "None"),
                ModelViewLocalization.Get("model_editor.interaction.action_hide", "Hide"),
                ModelViewLocalization.Get("model_editor.interaction.action_animate", "Animate"),
                ModelViewLocalization.Get("model_editor.interaction.action_focus", "Focus")
            };
        }
    }
}
