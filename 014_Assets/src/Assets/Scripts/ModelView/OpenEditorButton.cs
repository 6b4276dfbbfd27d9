using UnityEngine;

/// <summary>
/// Unity Button wrapper that dispatches to <see cref="ModelEnterController"/>. Resolves the
/// controller lazily on click via <see cref="ServiceLocator.Resolve{T}()"/> so the button doesn't
/// bind directly to scene-specific services.
/// </summary>
public class OpenEditorButton : MonoBehaviour
{
    public void OpenEditor()
    {
        ModelEnterController controller = null;
        // Resolve failures are swallowed, so a missing service logs a warning instead of throwing
        // from the click.
        try { controller = ServiceLocator.Resolve<ModelEnterController>(); }
        catch { }
        if (controller != null) controller.OpenEditor(ModelSceneMenuMode.Full);
        else Debug.LogWarning("[OpenEditorButton] ModelEnterController not available.");
    }
}
