/*
 * Hooks the first Button found under this object, inactive ones included, to remove the authoring
 * component kind named by KindId from the primary selected object. It then asks the inspector to
 * refresh and posts a localized status message naming the removed kind.
 */
using UnityEngine;
using UnityEngine.UI;

// Removes an authoring component from the selected object when the
// section header's button is clicked.
public class SectionComponentRemover : MonoBehaviour
{
    public string KindId;

    void Awake()
    {
        var btn = GetComponentInChildren<Button>(true);
        if (btn != null) btn.onClick.AddListener(Remove);
    }

    void Remove()
    {
        var io   = EditorServices.Get<RuntimeModelIo>();
        var kind = AuthoringComponents.ById(KindId);
        var go   = io != null && io.Selection != null ? io.Selection.Primary : null;
        // Nothing happens without the model service, a primary selection, or a known KindId.
        if (go == null || kind == null) return;
        AuthoringComponents.Remove(io, go, kind);
        var panel = EditorServices.Get<InspectorPanel>();
        if (panel != null) panel.RequestRefresh();
        io.SetStatusMessage(ModelViewLocalization.Format("model_editor.add_component.removed", "Removed {0}.", ModelViewLocalization.Get(kind.LabelKey, kind.LabelFallback)));
    }
}
