/*
 * Listens to DragDropImport on enable and registers the static ModeAt as its drop-mode callback,
 * then caches the drag-over flag and the last cursor position from each event. Every event while a
 * model is loaded re-anchors both halves for the current orientation and repaints them. ModeAt and
 * Show both decide through IsReplaceHalf, so the highlighted half always matches the import mode
 * the drop will use.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Split drop overlay for the compact layout: while files are dragged over with a model loaded,
/// one half replaces the active model and the other adds; the drop mode comes from the cursor's half.</summary>
public class CompactDropSplit : MonoBehaviour
{
    [SerializeField, Range(0f, 1f)] private float _shadeAlpha = 0.5f;
    [SerializeField] private float _inset = 2f; // px inside each half's edge
    [SerializeField] private Color _frameNormal = new Color(0.227f, 0.227f, 0.227f, 1f); // frame of the inactive half
    [SerializeField] private Color _frameDragOver = new Color(0.984f, 0.949f, 0.514f, 1f); // active frame during drag-over
    [SerializeField, Range(0f, 1f)] private float _dragOverFade = 0.4f; // active caption during drag-over

    [SerializeField] private GameObject _overlay;
    [SerializeField] private RectTransform _replaceRect;
    [SerializeField] private RectTransform _addRect;
    [SerializeField] private Graphic[] _replaceFrame; // outer frame lines only (fill left untouched)
    [SerializeField] private Graphic[] _addFrame;
    [SerializeField] private CanvasGroup _replaceFade;
    [SerializeField] private CanvasGroup _addFade;
    [SerializeField] private Graphic _replaceShade;
    [SerializeField] private Graphic _addShade;

    private RuntimeModelIo _editor;
    private bool _over;
    private Vector2 _pos;
    private bool _hasPos;
    /// <summary>
    /// Lets the static ModeAt reach the enabled component; the most recently enabled one wins.
    /// </summary>
    private static CompactDropSplit _instance;

    private void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        _instance = this;
        DragDropImport.DragOverChanged += OnOver;
        DragDropImport.DragPositionChanged += OnPosition;
        DragDropImport.DropModeAt = ModeAt;
        Hide();
    }

    private void OnDisable()
    {
        DragDropImport.DragOverChanged -= OnOver;
        DragDropImport.DragPositionChanged -= OnPosition;
        // Clears the callback only when this component is the registered one, so disabling an
        // older instance does not unhook a newer one.
        if (_instance == this) { _instance = null; DragDropImport.DropModeAt = null; }
        _over = false;
        Hide();
    }

    // Landscape vs portrait only.
    private static bool Wide => Screen.width >= Screen.height;

    private bool HasModel
    {
        get
        {
            // Resolved lazily as well, since the service may not exist yet when OnEnable ran.
            if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
            return _editor != null && _editor.Document != null && _editor.Document.Count > 0;
        }
    }

    private static ModelImportMode ModeAt(Vector2 screenPos)
    {
        // With no document or an empty one the drop falls back to Default, neither replacing nor
        // adding.
        if (_instance == null || !_instance.HasModel) return ModelImportMode.Default;
        return IsReplaceHalf(screenPos) ? ModelImportMode.ReplaceActive : ModelImportMode.Add;
    }

    private static bool IsReplaceHalf(Vector2 p)
    {
        // Pairs with LayoutHalves: replace is the left half in landscape and the y 0.5–1 anchors
        // in portrait; e.g. on 1920x1080 a cursor at x=500 is below 960, so it gives
        // ReplaceActive.
        return Wide ? p.x < Screen.width * 0.5f : p.y > Screen.height * 0.5f;
    }

    private void OnOver(bool over)
    {
        _over = over;
        if (!over)
        {
            // Dropping the position makes the next drag highlight the replace half until a
            // position arrives.
            _hasPos = false;
            Hide();
            return;
        }
        // Without a loaded model the overlay stays hidden, matching the Default mode ModeAt
        // returns.
        if (HasModel) Show();
    }

    private void OnPosition(Vector2 pos)
    {
        _pos = pos;
        _hasPos = true;
        if (_over && HasModel) Show();
    }

    private void Show()
    {
        if (_overlay == null) return;
        LayoutHalves();
        // Before any position is known, the replace half is shown as hovered.
        bool hoverReplace = !_hasPos || IsReplaceHalf(_pos);
        Paint(_replaceFrame, _replaceFade, _replaceShade, hoverReplace);
        Paint(_addFrame, _addFade, _addShade, !hoverReplace);
        if (!_overlay.activeSelf) _overlay.SetActive(true);
    }

    /// <summary>Active half gets the drag-over frame, faded caption and shade; the other keeps the normal
    /// frame, a full caption and no shade.</summary>
    private void Paint(Graphic[] frame, CanvasGroup text, Graphic shade, bool hovered)
    {
        if (shade != null)
        {
            Color sc = shade.color;
            sc.a = hovered ? _shadeAlpha : 0f;
            shade.color = sc;
        }
        Color fc = hovered ? _frameDragOver : _frameNormal;
        if (frame != null)
            for (int i = 0; i < frame.Length; i++)
                if (frame[i] != null) frame[i].color = fc;
        if (text != null) text.alpha = hovered ? _dragOverFade : 1f;
    }

    private void Hide()
    {
        if (_overlay != null && _overlay.activeSelf) _overlay.SetActive(false);
    }

    private void LayoutHalves()
    {
        if (Wide)
        {
            Fit(_replaceRect, new Vector2(0f, 0f), new Vector2(0.5f, 1f));
            Fit(_addRect, new Vector2(0.5f, 0f), new Vector2(1f, 1f));
        }
        else
        {
            Fit(_replaceRect, new Vector2(0f, 0.5f), new Vector2(1f, 1f));
            Fit(_addRect, new Vector2(0f, 0f), new Vector2(1f, 0.5f));
        }
    }

    private void Fit(RectTransform rt, Vector2 min, Vector2 max)
    {
        if (rt == null) return;
        rt.anchorMin = min;
        rt.anchorMax = max;
        // Insets the rect by _inset on every side, so with the default 2 each half is 4 px
        // narrower and shorter than its anchor area.
        rt.offsetMin = new Vector2(_inset, _inset);
        rt.offsetMax = new Vector2(-_inset, -_inset);
    }
}
