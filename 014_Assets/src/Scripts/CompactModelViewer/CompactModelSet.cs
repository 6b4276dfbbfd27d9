using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Several files on one shared canvas.
//
// Every file's models stay in the document; the switcher picks the active one, and every other
// model is parked through ModelParking. The active root is also the editor's ReplaceTarget.
public class CompactModelSet : MonoBehaviour
{
    RuntimeModelIo _editor;
    CompactModelSwitcher _switcher;
    ModelCameraController _camera;

    Button _replaceButton;
    Button _addButton;

    SceneDocument _doc;
    GameObject _activeRoot;
    /// <summary>
    /// Entry count at the previous document change. Zero means nothing was shown yet, so the first
    /// file to arrive is not treated as an addition.
    /// </summary>
    int _lastCount;

    readonly List<ModelEntry> _entries = new List<ModelEntry>();

    // Markers this class added itself, so a file's own markers are never renumbered or removed.
    readonly HashSet<SubModel> _ourMarkers = new HashSet<SubModel>();

    public void Init(RuntimeModelIo editor, CompactModelSwitcher switcher, ModelCameraController camera,
                     Button replaceButton, Button addButton)
    {
        _editor = editor;
        _switcher = switcher;
        _camera = camera;
        _replaceButton = replaceButton;
        _addButton = addButton;

        // Both buttons are marked for the web host's file picker; "+ Add" also opens the chooser here.
        WebFilePicker.Mark(_replaceButton, WebFilePicker.Kind.Model);
        WebFilePicker.Mark(_addButton, WebFilePicker.Kind.Model);
        if (_addButton != null) _addButton.onClick.AddListener(OnAddClicked);

        if (_switcher != null)
        {
            _switcher.SelectionChanged += OnSwitcherChanged;
            // The switcher's per-item x requests removal.
            _switcher.RemoveRequested += OnRemoveRequested;
        }

        // Runs OnDocChanged once even with no document, so parking, the switcher and ReplaceTarget
        // start out matching the current state.
        Observe();
    }

    void OnDestroy()
    {
        if (_switcher != null)
        {
            _switcher.SelectionChanged -= OnSwitcherChanged;
            _switcher.RemoveRequested -= OnRemoveRequested;
        }
        if (_doc != null) _doc.Changed -= OnDocChanged;
        if (_addButton != null) _addButton.onClick.RemoveListener(OnAddClicked);
        if (_editor != null) _editor.ReplaceTarget = null;
    }

    void Update()
    {
        // The document can land after init (scene restore); observe it once it exists.
        if (_doc == null || _doc != (_editor != null ? _editor.Document : null)) Observe();
    }

    void Observe()
    {
        SceneDocument doc = _editor != null ? _editor.Document : null;
        if (doc == _doc) return;

        if (_doc != null) _doc.Changed -= OnDocChanged;
        _doc = doc;
        if (_doc != null) _doc.Changed += OnDocChanged;

        OnDocChanged();
    }

    void OnAddClicked()
    {
        if (_editor != null) _editor.PickModels(ModelImportMode.Add);
    }

    // Removal asks for confirmation: one mis-tap on a phone must not destroy a file.
    void OnRemoveRequested(int index)
    {
        // The switcher's items can be older than _entries, which is rebuilt on every document
        // change.
        if (_editor == null || index < 0 || index >= _entries.Count) return;

        // The root is captured now, so the confirmation removes the model named in the prompt even
        // if _entries is rebuilt while the dialog is open.
        GameObject root = _entries[index].Root;
        ConfirmDialog.Show(
            ModelViewLocalization.Format("model_editor.compact.remove_model_confirm", "Remove “{0}” from the file?", NameOf(_entries[index], index)),
            () => { if (_editor != null) _editor.RemoveModelImmediate(root); },
            true);
    }

    void OnSwitcherChanged(int index)
    {
        if (index < 0 || index >= _entries.Count) return;
        SetActive(_entries[index].Root, frame: true);
    }

    static string NameOf(ModelEntry e, int index)
    {
        if (!string.IsNullOrWhiteSpace(e.DisplayName)) return e.DisplayName.Trim();
        return ModelViewLocalization.Format("model_editor.compact.model_default_name", "Model {0}", index + 1);
    }

    void OnDocChanged()
    {
        // Rebuilt from scratch each time, so removed or emptied entries simply drop out.
        _entries.Clear();
        if (_doc != null)
        {
            for (int i = 0; i < _doc.Models.Count; i++)
            {
                ModelEntry e = _doc.Models[i];
                // Node-backed models only: primitives have no file behind them.
                if (e != null && e.Root != null && !e.PrimitiveType.HasValue) _entries.Add(e);
            }
        }

        int count = _entries.Count;
        GameObject target = null;
        bool frame = false;

        if (count > 0)
        {
            // Going from 0 to 1 model takes the else branch below. Example: 2 → 3 shows and frames
            // the third; 0 → 1 shows the file without moving the camera.
            if (_lastCount > 0 && count > _lastCount)
            {
                // A model was added: show the newest one and frame it.
                target = _entries[count - 1].Root;
                frame = true;
            }
            else if (_activeRoot != null && _entries.Exists(e => e.Root == _activeRoot))
            {
                // The active model is still there: keep it, no camera move.
                target = _activeRoot;
            }
            else
            {
                // The active root is gone: fall back to the last model.
                target = _entries[count - 1].Root;
                // False on the very first file, so the initial load keeps the current camera.
                frame = _lastCount > 0;
            }
        }

        _lastCount = count;
        // With no models the target is null: every entry is parked, ReplaceTarget is cleared and
        // the switcher gets an empty list.
        SetActive(target, frame);
    }

    void SetActive(GameObject root, bool frame)
    {
        _activeRoot = root;

        // Parks every model but the active one and collects every model's name for the switcher.
        int index = -1;
        List<string> names = new List<string>(_entries.Count);
        for (int i = 0; i < _entries.Count; i++)
        {
            // The second argument parks the model, so only the active root stays unparked.
            ModelParking.Park(_entries[i].Root, _entries[i].Root != root);
            if (_entries[i].Root == root) index = i;
            names.Add(NameOf(_entries[i], i));
        }

        if (_editor != null) _editor.ReplaceTarget = root;

        SyncMarkers();
        if (_switcher != null)
            _switcher.SetModels(names, Mathf.Max(0, index));

        if (frame && root != null) FrameActive(root);
    }

    void FrameActive(GameObject root)
    {
        if (_camera == null) return;

        // Inactive renderers are skipped, so hidden parts do not widen the frame.
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(false);
        if (renderers.Length == 0) return;

        // Seeded from the first renderer rather than a default Bounds, which would also enclose
        // the world origin.
        Bounds b = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++) b.Encapsulate(renderers[i].bounds);

        _camera.FrameBounds(b, false);
    }

    // With two or more models each gets a numbered marker (its position in the list, from 1).
    // A model that already has its own marker keeps it untouched; markers this class added are
    // renumbered, and removed once fewer than two models remain.
    void SyncMarkers()
    {
        if (_entries.Count >= 2)
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                GameObject root = _entries[i].Root;
                SubModel sub = root.GetComponent<SubModel>();
                if (sub == null)
                {
                    sub = root.AddComponent<SubModel>();
                    // Recorded so that only markers created here are later renumbered or
                    // destroyed.
                    _ourMarkers.Add(sub);
                }
                if (_ourMarkers.Contains(sub)) sub.Index = i + 1;
            }
        }
        else
        {
            foreach (SubModel m in _ourMarkers)
                if (m != null) Destroy(m);
            // Cleared after destroying, so a later count of two or more adds fresh markers.
            _ourMarkers.Clear();
        }
    }
}
