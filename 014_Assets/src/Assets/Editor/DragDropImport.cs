using System.Collections.Generic;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Desktop drag-and-drop import for the player build. Receives drag-state, drag-position and drop
/// messages and forwards them to the editor.
/// <para>
/// Drops are buffered over a short window and flushed only after no further drop arrived for a
/// beat, so a multi-file drop becomes one import.
/// </para>
/// </summary>
public class DragDropImport : MonoBehaviour
{
    // Window after the LAST drop message.
    private const float FlushDelay = 0.3f;

    /// <summary>
    /// Resolved in OnEnable and retried in Update, because the editor may register later than this
    /// component.
    /// </summary>
    private RuntimeModelIo _editor;
    private readonly List<ItemWithStream> _pending = new List<ItemWithStream>();
    private float _lastArrival;
    private readonly List<RaycastResult> _uiHits = new List<RaycastResult>();

    private void OnEnable()
    {
        if (_editor == null)
        {
            _editor = GetComponent<RuntimeModelIo>();
        }
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
    }

    private void OnDisable()
    {
        // Disabling discards buffered drops. They are not imported after re-enabling.
        _pending.Clear();
    }

    /// <summary>Fires with true when a drag enters ("1"), false otherwise.</summary>
    public static event System.Action<bool> DragOverChanged;

    /// <summary>Null-safe handler — inert while DragOverChanged has no subscriber.</summary>
    public void OnDragStateMessage(string msg)
    {
        // Any message other than "1", including null, counts as the drag leaving.
        DragOverChanged?.Invoke(msg == "1");
    }

    /// <summary>
    /// Fires with the drag's screen position, parsed from an "x|y" message. Null-safe: inert with
    /// no subscriber.
    /// </summary>
    public static event System.Action<Vector2> DragPositionChanged;

    public void OnDragPositionMessage(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return;
        }
        string[] parts = msg.Split('|');
        // Messages that aren't exactly two integers are ignored, e.g. "12|34|5" or "1.5|2".
        if (parts.Length == 2 && int.TryParse(parts[0], out int x) && int.TryParse(parts[1], out int y))
        {
            DragPositionChanged?.Invoke(new Vector2(x, y));
        }
    }

    public static System.Func<Vector2, ModelImportMode> DropModeAt;

    private ModelImportMode _pendingMode;

    public void OnDropMessage(string msg)
    {
    }

    private void Update()
    {
        // Unscaled time keeps the flush running while timeScale is 0. Example: drops at 1.0 and
        // 1.2 flush on the first frame at or after 1.5.
        if (_pending.Count == 0 || Time.unscaledTime - _lastArrival < FlushDelay)
        {
            return;
        }
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
            if (_editor == null)
            {
                return; // editor not up yet — keep files
            }
        }
        // The copy lets _pending be cleared without emptying the list handed to the importer.
        List<ItemWithStream> items = new List<ItemWithStream>(_pending);
        // Consume only when the batch actually reached the importer.
        if (_editor.ImportDropped(items, _pendingMode))
        {
            _pending.Clear();
        }
    }

    private bool IsOverUi(Vector2 screenPos)
    {
        EventSystem es = EventSystem.current;
        if (es == null)
        {
            return false;
        }
        // The hit list is reused across calls instead of being allocated each time.
        _uiHits.Clear();
        es.RaycastAll(new PointerEventData(es) { position = screenPos }, _uiHits);
        return _uiHits.Count > 0;
    }
}
