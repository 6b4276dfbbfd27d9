/*
 * Open copies the editor's current export settings into the toggles without firing change events,
 * then shows the panel. Export writes the toggles back, runs the scene export and closes. Open
 * must run first because it caches the editor that OnExport reads. Any toggle left unassigned
 * leaves its setting unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Export dialog: edits the editor's ExportOptimizationSettings, then runs the scene export.</summary>
public class ExportSettingsDialog : MonoBehaviour
{
    [SerializeField] private GameObject _panel;
    [SerializeField] private Toggle _projectMode;
    [SerializeField] private Toggle _embedPreview;
    [SerializeField] private Toggle _lockExport;
    [SerializeField] private Toggle _meshesOnly;
    [SerializeField] private Button _exportButton;
    [SerializeField] private Button _cancelButton;
    private RuntimeModelIo _editor;

    private void Awake()
    {
        if (_exportButton != null) _exportButton.onClick.AddListener(OnExport);
        if (_cancelButton != null) _cancelButton.onClick.AddListener(Close);
    }

    public void Open()
    {
        _editor = EditorServices.Get<RuntimeModelIo>();
        ExportOptimizationSettings o = _editor != null ? _editor.ExportOptimization : null;
        // With no editor or settings available, the panel is never shown.
        if (o == null) return;
        if (_projectMode != null) _projectMode.SetIsOnWithoutNotify(o.exportMode == GlbExportMode.Project);
        if (_embedPreview != null) _embedPreview.SetIsOnWithoutNotify(o.embedPreview);
        if (_lockExport != null) _lockExport.SetIsOnWithoutNotify(o.lockExport);
        if (_meshesOnly != null) _meshesOnly.SetIsOnWithoutNotify(o.meshesOnly);
        (_panel != null ? _panel : gameObject).SetActive(true);
    }

    private void OnExport()
    {
        ExportOptimizationSettings o = _editor != null ? _editor.ExportOptimization : null;
        if (o != null)
        {
            // Turning the project toggle off selects plain Glb mode.
            if (_projectMode != null) o.exportMode = _projectMode.isOn ? GlbExportMode.Project : GlbExportMode.Glb;
            if (_embedPreview != null) o.embedPreview = _embedPreview.isOn;
            if (_lockExport != null) o.lockExport = _lockExport.isOn;
            if (_meshesOnly != null) o.meshesOnly = _meshesOnly.isOn;
            // The export runs only when settings exist; otherwise the dialog just closes.
            _editor.OnExportSceneClicked();
        }
        Close();
    }

    /// <summary>
    /// When no panel is assigned, the dialog's own GameObject is hidden instead.
    /// </summary>
    private void Close() => (_panel != null ? _panel : gameObject).SetActive(false);
}
