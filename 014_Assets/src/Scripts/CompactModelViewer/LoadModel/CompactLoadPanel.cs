using UnityEngine;
using UnityEngine.UI;
using TMPro;

// The compact mode's model loader.
//
// Empty shows a frame with a "Load model" card inside it; loading covers the viewer with a dim
// backdrop and a plaque with an indeterminate sweep, since the import reports no byte progress.
// Cancel discards the current import. While the panel is showing, BusyOverlay is suppressed.
public class CompactLoadPanel : MonoBehaviour
{
    [SerializeField] RuntimeModelIo _editor;

    [SerializeField] Image _blocker;                // the viewer, covered while a file loads
    [SerializeField] GameObject _frameRoot;         // the sprite, or the group holding the frame images
    [SerializeField] Graphic[] _frame;              // tinted together; an array, so a multi-image frame still works
    [SerializeField] GameObject _emptyGroup;
    [SerializeField] CanvasGroup _emptyFade;        // the card under the frame: faded while a file is dragged over the canvas
    [SerializeField] GameObject _loadingGroup;
    [SerializeField] Button _pickButton;            // the empty card's button - opens the file chooser
    [SerializeField] Button _cancelButton;
    [SerializeField] TMP_Text _fileName;
    [SerializeField] RectTransform _progressFill;   // anchored overlay on the plaque's track rect, width swept indeterminately

    [SerializeField] Color _loadingBackdrop = new Color(19f / 255f, 19f / 255f, 21f / 255f, 0.5f);
    [SerializeField] Color _frameNormal = new Color(0.227f, 0.227f, 0.227f, 1f);   // #3A3A3A
    [SerializeField] Color _frameDragOver = new Color(0.984f, 0.949f, 0.514f, 1f); // #FBF283
    [SerializeField, Range(0f, 1f)] float _dragOverFade = 0.4f;
    [SerializeField] float _sweepSeconds = 1.6f;    // one pass of the indeterminate fill
    [SerializeField, Range(0.05f, 1f)] float _sweepWidth = 0.3f;

    enum State { Hidden, Empty, Loading }
    State _state;
    bool _stateApplied;             // first refresh always applies (an initial Hidden must still hide)
    bool _importing;
    bool _dragOver;

    SceneDocument _doc;

    void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();

        if (_editor != null)
        {
            // Removing first keeps repeated enables from adding a second handler. These handlers
            // stay attached through a disable, so _importing stays current while the panel is
            // hidden.
            _editor.ImportStarted -= OnImportStarted;
            _editor.ImportFinished -= OnImportFinished;
            _editor.ImportStarted += OnImportStarted;
            _editor.ImportFinished += OnImportFinished;
        }

        // Dragging a file anywhere over the canvas tints the frame.
        DragDropImport.DragOverChanged += OnDragOverChanged;

        // Marked for the web host's file picker; the click listener opens the editor's own chooser.
        WebFilePicker.Mark(_pickButton, WebFilePicker.Kind.Model);
        if (_pickButton != null) _pickButton.onClick.AddListener(OnPick);
        if (_cancelButton != null) _cancelButton.onClick.AddListener(OnCancel);

        _stateApplied = false;          // panel state survives a toggle off and on; re-apply it
        ObserveDocument();
        Refresh();
    }

    void OnDestroy()
    {
        if (_editor != null)
        {
            _editor.ImportStarted -= OnImportStarted;
            _editor.ImportFinished -= OnImportFinished;
        }
    }

    void OnDisable()
    {
        DragDropImport.DragOverChanged -= OnDragOverChanged;

        if (_pickButton != null) _pickButton.onClick.RemoveListener(OnPick);
        if (_cancelButton != null) _cancelButton.onClick.RemoveListener(OnCancel);

        // Dropped on disable; OnEnable and Update observe the document again.
        if (_doc != null) { _doc.Changed -= Refresh; _doc = null; }

        // Reset so the busy overlay is not left suppressed once the panel is off.
        BusyOverlay.Suppressed = false;
    }

    void Update()
    {
        if (_doc == null) ObserveDocument();        // the document may be assigned after this is enabled

        if (_state == State.Loading && _progressFill != null)
        {
            // Indeterminate, bytes unavailable: a band crosses the full width and wraps around.
            float t = Mathf.Repeat(Time.unscaledTime / Mathf.Max(0.1f, _sweepSeconds), 1f);
            float x = Mathf.Lerp(-_sweepWidth, 1f, t);
            _progressFill.anchorMin = new Vector2(Mathf.Clamp01(x), 0f);
            _progressFill.anchorMax = new Vector2(Mathf.Clamp01(x + _sweepWidth), 1f);
            _progressFill.offsetMin = Vector2.zero;
            _progressFill.offsetMax = Vector2.zero;
        }
    }

    void ObserveDocument()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        SceneDocument doc = _editor != null ? _editor.Document : null;
        if (doc == _doc) return;

        if (_doc != null) _doc.Changed -= Refresh;
        _doc = doc;
        if (_doc != null) _doc.Changed += Refresh;
        Refresh();
    }

    void OnImportStarted(string fileName)
    {
        _importing = true;
        if (_fileName != null) _fileName.text = fileName ?? "";
        // While inactive only the flag changes; OnEnable's Refresh applies the state later.
        if (isActiveAndEnabled) Refresh();
    }

    void OnImportFinished() { _importing = false; if (isActiveAndEnabled) Refresh(); }

    void OnDragOverChanged(bool over) { _dragOver = over; ApplyDragOver(); }

    // The desktop's own pick entry point; the OS dialog and the import pipeline are shared.
    void OnPick() { if (_editor != null) _editor.OnAddModelClicked(); }

    void OnCancel()
    {
        if (_editor != null) _editor.DiscardCurrentImport();
        // Stays disabled until Apply enters Loading again.
        if (_cancelButton != null) _cancelButton.interactable = false;
    }

    void Refresh()
    {
        // An import in progress wins over document state. The panel hides only once the document
        // holds at least one model.
        State next = _importing ? State.Loading : (_doc != null && _doc.Count > 0 ? State.Hidden : State.Empty);
        // Unchanged state is not re-applied, except on the first refresh after an enable.
        if (_stateApplied && next == _state) return;
        _state = next;
        _stateApplied = true;
        Apply();
    }

    void Apply()
    {
        // True for both Empty and Loading: the frame is shown in either state.
        bool empty = _state != State.Hidden;

        if (_frameRoot != null) _frameRoot.SetActive(empty);
        if (_emptyGroup != null) _emptyGroup.SetActive(_state == State.Empty);
        if (_loadingGroup != null) _loadingGroup.SetActive(_state == State.Loading);

        if (_blocker != null)
        {
            _blocker.color = _state == State.Loading ? _loadingBackdrop : Color.clear;
            _blocker.raycastTarget = _state == State.Loading; // absorbs viewer input only while loading
        }

        // Re-enabled per import: it latches off when the user cancels mid-load (DiscardCurrentImport).
        if (_cancelButton != null && _state == State.Loading) _cancelButton.interactable = true;

        // The busy overlay is suppressed whenever the panel is showing, so only one loading
        // indicator appears.
        BusyOverlay.Suppressed = empty;
        ApplyDragOver();
    }

    void ApplyDragOver()
    {
        // Yellow frame colour while a file is dragged over the empty card; grey otherwise.
        bool over = _dragOver && _state == State.Empty;

        Color c = over ? _frameDragOver : _frameNormal;
        if (_frame != null)
            for (int i = 0; i < _frame.Length; i++)
                if (_frame[i] != null) _frame[i].color = c;

        // The card content fades while the frame turns yellow; the frame itself stays at full strength.
        if (_emptyFade != null) _emptyFade.alpha = over ? _dragOverFade : 1f;
    }
}
