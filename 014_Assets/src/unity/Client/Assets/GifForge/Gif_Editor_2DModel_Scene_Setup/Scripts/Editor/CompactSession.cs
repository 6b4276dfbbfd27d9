using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The compact face's session state and its Save / Export actions.
///
/// Save captures the live camera into the scene settings, then writes the scene through
/// <see cref="AutosaveService.FlushAndSave"/> (with <see cref="ModelParking.ExposeAll" />) into a
/// project cache slot, creating one with <see cref="ProjectCacheService.CreateAsync"/> on the first save.
/// Export restores the session's default export settings and opens the export settings dialog,
/// falling back to <see cref="RuntimeModelIo.OnExportSceneClicked"/> when there is none.
/// </summary>
public class CompactSession : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private AutosaveService _autosave;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private Camera _camera;

    /// <summary>The cache entry the autosave writes to; null until the first save CREATES one.</summary>
    public string SlotId { get; private set; }

    /// <summary>Name of the loaded model, used to name the first save slot.</summary>
    public string ModelName { get; private set; }

    /// <summary>True while a cache write is in flight — the action buttons ignore taps meanwhile.</summary>
    public bool Busy { get; private set; }

    /// <summary>Export settings as they were when the session started; restored before each export.</summary>
    private ExportOptimizationSettings _exportDefaults;

    private Camera Cam => _camera != null ? _camera : Camera.main;

    private void OnEnable()
    {
        // Each enable starts a new session with no save slot yet.
        SlotId = null;
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_autosave == null) _autosave = EditorServices.Get<AutosaveService>();
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        // The snapshot is taken only once, at the first enable where the editor has export
        // settings. Later enables keep that first snapshot.
        if (_exportDefaults == null && _editor != null && _editor.ExportOptimization != null)
            _exportDefaults = _editor.ExportOptimization.Clone();
    }

    /// <summary>Called when a model has finished loading.</summary>
    public void OnModelLoaded(string modelName)
    {
        SlotId = null; // every (re)load starts a cache entry of its own
        // Blank or whitespace-only names become null, so the first save uses the default slot
        // name.
        ModelName = string.IsNullOrWhiteSpace(modelName) ? null : modelName.Trim();
    }

    /// <summary>Writes the live camera into the scene settings the autosave serializes.</summary>
    public void CaptureCamera()
    {
        Camera cam = Cam;
        if (cam == null || _settings == null) return;
        _settings.HasCamera = true;
        _settings.CamPos = cam.transform.position;
        _settings.CamRot = cam.transform.rotation;
        _settings.CamFov = cam.fieldOfView;
    }

    /// <summary>
    /// Saves the scene into the project cache, creating a slot on the first save, and reports the
    /// result in the status line.
    /// </summary>
    public async UniTask SaveAsync()
    {
        if (Busy || _autosave == null) return;
        // Busy is set before the first await, so a second tap during CreateAsync returns at the
        // guard. The finally clears it on every exit, including the early return.
        Busy = true;
        try
        {
            // The camera is written into the settings before FlushAndSave, so the saved scene
            // carries the current view.
            CaptureCamera();
            // In this method, only the existing-slot branch sets AutosaveStore.CurrentProjectId.
            if (string.IsNullOrEmpty(SlotId))
            {
                // With no usable model name, the slot gets the localized default name.
                ProjectEntry created = await ProjectCacheService.CreateAsync(ModelName ?? ModelViewLocalization.Get("model_editor.projects.first_name", "Project 1"));
                // On a failed create SlotId stays null, so the next save tries to create a slot
                // again.
                if (created == null)
                {
                    Status(ModelViewLocalization.Get("model_editor.compact.save_failed", "Could not create a save slot."));
                    return;
                }
                SlotId = created.id;
            }
            else AutosaveStore.CurrentProjectId = SlotId; // point the autosave at the existing slot

            // Save with all parked models exposed.
            using (ModelParking.ExposeAll())
                _autosave.FlushAndSave();

            ProjectCatalog.Touch(SlotId);
            ProjectEntry entry = ProjectCatalog.Find(SlotId);
            // If the catalog has no entry for the slot, the message falls back to ModelName.
            Status(ModelViewLocalization.Format("model_editor.compact.saved", "Saved to \"{0}\".", entry != null ? entry.name : ModelName));
        }
        catch (Exception e)
        {
            Status(ModelViewLocalization.Format("model_editor.compact.save_error", "Save FAILED: {0}", e.Message));
            Debug.LogError("[CompactSession] Save failed: " + e);
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// Restores the session's default export settings, captures the camera, and opens the export
    /// settings dialog, or exports directly when no dialog is available.
    /// </summary>
    public void Export()
    {
        // No export while a save is in flight.
        if (Busy || _editor == null) return;

        // Start the dialog from the session's default export settings.
        if (_exportDefaults != null && _editor.ExportOptimization != null)
            _editor.ExportOptimization.CopyFrom(_exportDefaults);
        CaptureCamera();

        ExportSettingsDialog dialog = EditorServices.Get<ExportSettingsDialog>();
        if (dialog != null) dialog.Open();
        else _editor.OnExportSceneClicked();
    }

    private void Status(string message)
    {
        if (_editor != null) _editor.SetStatusMessage(message);
    }
}
