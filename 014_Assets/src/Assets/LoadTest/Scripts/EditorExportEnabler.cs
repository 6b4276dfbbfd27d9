/*
 * Keeps the export button's interactable state in step with the current scene document's entry
 * count. The component subscribes to the document's Changed event and applies the count again on
 * each change. It rebinds whenever the model IO service exposes a different document instance.
 */
using UnityEngine;

/// <summary>
/// Enables the EXPORT button while the scene document holds at least one entry,
/// following the document's change notifications.
/// </summary>
public class EditorExportEnabler : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private EditorUiButtonView _view;

    private SceneDocument _observedDoc;

    private void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        Observe();
    }

    private void OnDisable()
    {
        if (_observedDoc != null)
        {
            _observedDoc.Changed -= OnDocumentChanged;
            _observedDoc = null;
        }
    }

    private void Update()
    {
        // Observe is retried each frame only while no document is bound, so a document that
        // appears later still gets hooked.
        if (_observedDoc == null) Observe();
    }

    private void Observe()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();

        var doc = _editor != null ? _editor.Document : null;
        // Rebinding only when the instance differs stops the handler from being subscribed twice
        // to the same document.
        if (!ReferenceEquals(_observedDoc, doc))
        {
            if (_observedDoc != null) _observedDoc.Changed -= OnDocumentChanged;
            _observedDoc = doc;
            if (_observedDoc != null) _observedDoc.Changed += OnDocumentChanged;
        }

        // Calling the handler directly applies the current count at once, without waiting for a
        // change event.
        OnDocumentChanged();
    }

    private void OnDocumentChanged()
    {
        if (_view != null)
            _view.SetInteractable(_observedDoc != null && _observedDoc.Count > 0);
    }
}
