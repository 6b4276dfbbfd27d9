/*
 * Opens one of three model scene entry points, chosen by a serialized target, through a controller
 * looked up from the service locator when Enter is called.
 */
using UnityEngine;

public class ModelSceneEntryButton : MonoBehaviour
{
    public enum Target { FullEditor, CompactEditor, Viewer }

    [SerializeField] private Target _target;

    public void Enter()
    {
        ModelEnterController controller = null;
        // Any exception from Resolve is swallowed, so a failed lookup ends in the warning below
        // rather than a throw.
        try { controller = ServiceLocator.Resolve<ModelEnterController>(); } catch { }
        if (controller == null)
        {
            Debug.LogWarning("[ModelSceneEntryButton] ModelEnterController not available.");
            return;
        }

        switch (_target)
        {
            // Both editor targets pass the Full menu mode and differ only in the preset set first.
            case Target.CompactEditor:
                EditorMode.SetPreset(EditorMode.Compact);
                controller.OpenEditor(ModelSceneMenuMode.Full);
                break;
            case Target.Viewer:
                // The viewer leaves the editor preset unchanged.
                controller.Open(new ModelOpenRequest
                {
                    OpenEditor = false,
                    SourceKind = ModelSourceKind.None,
                    MenuMode = ModelSceneMenuMode.Full
                });
                break;
            // Also handles FullEditor.
            default:
                EditorMode.SetPreset(EditorMode.Full);
                controller.OpenEditor(ModelSceneMenuMode.Full);
                break;
        }
    }
}
