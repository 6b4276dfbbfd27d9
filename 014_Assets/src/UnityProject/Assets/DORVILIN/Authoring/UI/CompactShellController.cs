/*
 * Drives the compact editor's buttons. It resolves editor services not assigned in the inspector
 * and wires clicks to save, export, the switch to the full editor, the stats toggle and model
 * picking. Most controls are enabled or shown only while the editor's current document holds at
 * least one item. The document is watched through its Changed event. The editor may have no
 * document yet when actions are hooked, so Update keeps calling ObserveDocument until one appears.
 * HookActions adds a CompactModelSet component at runtime; UnhookActions destroys it and drops the
 * document subscription, so the two calls must stay paired.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Compact editor chrome: save, export, switch to the full editor, scene stats and the model
/// picker buttons, enabled according to whether the document has content.
/// </summary>
public class CompactShellController : CompactShellBase
{
    [Header("Editor services")]
    [SerializeField] private RuntimeModelIo _editor;

    [SerializeField] private CompactSession _session;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private ModelCameraController _cameraController;


    [Header("Editor actions (top-right)")]
    [SerializeField] private Button _saveButton;

    [SerializeField] private Button _exportButton;
    [SerializeField] private Button _fullEditorButton;
    [SerializeField] private Button _statsButton;
    [SerializeField] private SceneStatsPanel _statsPanel;

    [Tooltip("Centred bottom button: opens the file picker to load a model into the scene.")]
    [SerializeField] private Button _addModelButton;

    [SerializeField] private GameObject _cameraHint;

    [Tooltip("The model switcher of this shell; found among the children when left empty.")]
    [SerializeField] private CompactModelSwitcher _modelSwitcher;

    [Tooltip("Top-left, beside 'Replace model': adds the picked model to the file.")]
    [SerializeField] private Button _addExtraModelButton;

    /// <summary>
    /// Not set in the inspector: HookActions creates it, and only when the editor and the add-model
    /// button both exist. UnhookActions destroys it and sets the field back to null.
    /// </summary>
    CompactModelSet _modelSet;
    [SerializeField] Color _exportTextEnabled = new Color(0.125f, 0.125f, 0.125f, 1f);
    [SerializeField] Color _exportTextDisabled = new Color(0.45f, 0.45f, 0.45f, 1f);
    [SerializeField] TMP_Text _exportLabel;
    /// <summary>
    /// The document currently subscribed to. While this is null, Update calls ObserveDocument every
    /// frame.
    /// </summary>
    SceneDocument _observedDoc;

    protected override void ResolveServices()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_session == null) _session = EditorServices.Get<CompactSession>();
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        if (_cameraController == null) _cameraController = EditorServices.Get<ModelCameraController>();
        if (_statsPanel == null) _statsPanel = EditorServices.Get<SceneStatsPanel>();
        // Start with the stats panel closed.
        if (_statsPanel != null) _statsPanel.Hide();
    }

    protected override void HookActions()
    {
        Hook(_saveButton, OnSaveClicked);
        Hook(_exportButton, OnExportClicked);
        Hook(_fullEditorButton, OnFullEditorClicked);
        Hook(_statsButton, OnStatsClicked);
        Hook(_addModelButton, OnAddModelButtonClicked);
        // Besides the click hook, the button is registered with WebFilePicker as a model picker.
        WebFilePicker.Mark(_addModelButton, WebFilePicker.Kind.Model);

        // Inactive children are included in the search, so a switcher under a disabled object is
        // still found.
        if (_modelSwitcher == null)
            _modelSwitcher = GetComponentInChildren<CompactModelSwitcher>(true);
        // The null check stops a second CompactModelSet from being added if HookActions runs again
        // before UnhookActions has cleared the field.
        if (_modelSet == null && _editor != null && _addModelButton != null)
        {
            _modelSet = gameObject.AddComponent<CompactModelSet>();
            _modelSet.Init(_editor, _modelSwitcher, _cameraController, _addModelButton, _addExtraModelButton);
        }

        // Subscribes and applies the enabled state at once; if the editor has no document yet,
        // Update retries.
        ObserveDocument();
    }

    protected override void UnhookActions()
    {
        Unhook(_saveButton);
        Unhook(_exportButton);
        Unhook(_fullEditorButton);
        Unhook(_statsButton);
        Unhook(_addModelButton);
        if (_modelSet != null)
        {
            Destroy(_modelSet);
            _modelSet = null;
        }

        if (_observedDoc != null)
        {
            _observedDoc.Changed -= OnDocumentChanged;
            _observedDoc = null;
        }
    }

    protected override void Update()
    {
        base.Update();
        // Keep retrying until the document is observable.
        if (_observedDoc == null) ObserveDocument();
    }

    // Subscribes to the editor's current document and refreshes the buttons from it.
    private void ObserveDocument()
    {
        SceneDocument document = _editor != null ? _editor.Document : null;
        // The subscription is swapped only when the editor holds a different document object. The
        // old one is unsubscribed first, so a replaced document no longer drives these buttons.
        if (!ReferenceEquals(_observedDoc, document))
        {
            if (_observedDoc != null) _observedDoc.Changed -= OnDocumentChanged;
            _observedDoc = document;
            if (_observedDoc != null) _observedDoc.Changed += OnDocumentChanged;
        }

        // Refreshes even when the document is unchanged; a null document leaves hasContent false.
        OnDocumentChanged();
    }

    private void OnDocumentChanged()
    {
        // A missing document and an empty one are treated alike. With Count 0, pan, colour tools,
        // stats and export are disabled, the stats panel closes, and the add-model buttons and
        // camera hint are hidden.
        bool hasContent = _observedDoc != null && _observedDoc.Count > 0;
        SetPanInteractable(hasContent);
        SetColourToolsInteractable(hasContent);
        if (_statsButton != null) _statsButton.interactable = hasContent;
        // Close the stats panel together with the content.
        if (!hasContent && _statsPanel != null) _statsPanel.Hide();
        // The activeSelf checks skip SetActive when the object is already in the wanted state.
        if (_addModelButton != null && _addModelButton.gameObject.activeSelf != hasContent)
            _addModelButton.gameObject.SetActive(hasContent);
        if (_addExtraModelButton != null && _addExtraModelButton.gameObject.activeSelf != hasContent)
            _addExtraModelButton.gameObject.SetActive(hasContent);
        if (_cameraHint != null && _cameraHint.activeSelf != hasContent) _cameraHint.SetActive(hasContent);
        if (_exportButton != null) _exportButton.interactable = hasContent;
        // When no label is assigned, the export button's text is looked up once, then tinted with
        // the enabled or disabled colour.
        if (_exportLabel == null && _exportButton != null)
            _exportLabel = _exportButton.GetComponentInChildren<TMP_Text>(true);
        if (_exportLabel != null) _exportLabel.color = hasContent ? _exportTextEnabled : _exportTextDisabled;
    }

    /// <summary>
    /// Clears the tool, resets the scene settings and then the camera. It then re-reads the
    /// settings tint and the directional light colour, so the swatches show the restored values,
    /// and posts a localized status message.
    /// </summary>
    protected override void DoReset()
    {
        SetToolNone();
        if (_settings != null) SceneSettingsOps.ResetAll(_settings);
        if (_cameraController != null) _cameraController.ResetView();
        // The background/lights swatches follow the restored defaults.
        if (_settings != null) SetBackgroundSwatch(_settings.Tint);
        var env = EditorServices.Get<ModelEnvironmentController>();
        if (env != null) SetLightSwatch(env.GetDirectionalLightColor());
        RefreshPanels();
        if (_editor != null)
            _editor.SetStatusMessage(ModelViewLocalization.Get(
                "model_editor.compact.reset_done", "View settings reset."));
    }

    protected override void SyncInitialSwatches()
    {
        if (_settings != null) SetBackgroundSwatch(_settings.Tint);
        var env = EditorServices.Get<ModelEnvironmentController>();
        if (env != null) SetLightSwatch(env.GetDirectionalLightColor());
    }

    /// <summary>
    /// Every click handler here calls DisarmReset first. The save runs as a UniTask that is started
    /// and not awaited.
    /// </summary>
    private void OnSaveClicked()
    {
        DisarmReset();
        if (_session != null) _session.SaveAsync().Forget();
    }

    private void OnExportClicked()
    {
        DisarmReset();
        if (_session != null) _session.Export();
    }

    private void OnAddModelButtonClicked()
    {
        DisarmReset();
        SetToolNone();
        // The tool is cleared before picking; picked models replace the active one.
        if (_editor != null) _editor.PickModels(ModelImportMode.ReplaceActive);
    }

    private void OnStatsClicked()
    {
        DisarmReset();
        // Looked up again here in case the panel was not available when services were resolved.
        if (_statsPanel == null) _statsPanel = EditorServices.Get<SceneStatsPanel>();
        if (_statsPanel != null) _statsPanel.Toggle();
    }

    // The model is saved first (when the session has a slot) so editing continues from the same
    // state in the full editor.
    private void OnFullEditorClicked()
    {
        DisarmReset();
        SetToolNone();
        SwitchToFullAsync().Forget();
    }

    /// <summary>
    /// Saves only when the session has a non-empty slot id. If the save throws, the error is logged
    /// and the switch to the full preset still happens.
    /// </summary>
    private async UniTaskVoid SwitchToFullAsync()
    {
        try
        {
            if (_session != null && !string.IsNullOrEmpty(_session.SlotId)) await _session.SaveAsync();
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[CompactShellController] Save before switching to Full failed: " + ex);
        }

        EditorMode.SetPreset(EditorMode.Full);
    }
}
