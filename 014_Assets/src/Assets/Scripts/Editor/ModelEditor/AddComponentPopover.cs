/*
 * Opens a panel of add-component rows for one target object and adds the chosen kind to it. Awake
 * registers the single Instance, maps each "Add_" child of the panel to its id, wires that row's
 * button to AddKind and then hides the root. Show stores the target, activates the root and
 * filters rows and group labels in RefreshRows, which also rebuilds the layout. Only then does it
 * place the panel at the screen point, clamped inside its parent. A row click copies the target,
 * closes the popup, adds the kind through AuthoringComponents, asks the InspectorPanel to refresh
 * and posts a status message.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup opened by the Inspector's AddComponentSection. Each child of the panel
/// named "Add_{id}" is a row for one AuthoringComponents kind; rows are grouped
/// under click, hover and structure labels, and the backdrop closes the popup.
/// </summary>
public class AddComponentPopover : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this popover; Show does
    /// nothing while it is null.
    /// </summary>
    public static AddComponentPopover Instance;

    [SerializeField] private GameObject _root;
    [SerializeField] private RectTransform _panel;
    [SerializeField] private Button _backdrop;
    [SerializeField] private GameObject _clickGroupLabel;
    [SerializeField] private GameObject _hoverGroupLabel;
    [SerializeField] private GameObject _structureGroupLabel;

    /// <summary>
    /// Row objects keyed by the name suffix after "Add_"; if two children share a suffix, the later
    /// one in the hierarchy wins.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, GameObject> _rows =
        new System.Collections.Generic.Dictionary<string, GameObject>();

    /// <summary>
    /// Object the open popup adds to; it is null while hidden, which is why AddKind copies it
    /// before calling Hide.
    /// </summary>
    private GameObject _target;

    private void Awake()
    {
        Instance = this;
        if (_backdrop != null)
        {
            _backdrop.onClick.AddListener(Hide);
        }

        CacheRows();
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void CacheRows()
    {
        _rows.Clear();
        if (_panel == null)
        {
            return;
        }

        foreach (Transform child in _panel)
        {
            if (child.name.StartsWith("Add_"))
            {
                // Drops the four-character prefix, so a child named "Add_Foo" gets the id "Foo".
                string id = child.name.Substring(4);
                _rows[id] = child.gameObject;
                Button button = child.GetComponentInChildren<Button>(true);
                if (button != null)
                {
                    string captured = id;
                    // Clearing the button's runtime listeners first keeps a repeated CacheRows
                    // call from adding a second AddKind handler.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => AddKind(captured));
                }
            }
        }
    }

    public static void Show(GameObject target, Vector2 screenPos)
    {
        if (Instance != null)
        {
            Instance.ShowInternal(target, screenPos);
        }
    }

    private void ShowInternal(GameObject target, Vector2 screenPos)
    {
        if (_root == null || _panel == null || target == null)
        {
            return;
        }

        _target = target;
        _root.SetActive(true);
        RefreshRows();
        // Runs after RefreshRows so the clamp reads the panel size from a layout rebuilt for only
        // the visible rows.
        PositionPanel(screenPos);
    }

    public void Hide()
    {
        _target = null;
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }

    // A row shows when the target lacks that kind, the current mode allows it
    // and the selected scene object accepts it; all other rows are hidden.
    private void RefreshRows()
    {
        bool hasClick = false;
        bool hasHover = false;
        bool hasStructure = false;
        RuntimeModelIo editor = EditorServices.Get<RuntimeModelIo>();
        SceneObject primary = editor != null && _target != null
            ? editor.Document.FindObject(_target)
            : null;
        for (int i = 0; i < AuthoringComponents.All.Length; i++)
        {
            AuthoringComponents.Kind kind = AuthoringComponents.All[i];
            // Kinds with no matching row in the panel, or whose row object is gone, are skipped.
            if (!_rows.TryGetValue(kind.Id, out GameObject row) || row == null)
            {
                continue;
            }

            bool visible = _target != null
                && !AuthoringComponents.Has(_target, kind)
                && CapsAllow(kind)
                && AuthoringComponents.Allows(kind, primary);
            row.SetActive(visible);
            if (visible)
            {
                if (kind.Channel == AuthoringChannel.Click)
                {
                    hasClick = true;
                }
                else if (kind.Channel == AuthoringChannel.Hover)
                {
                    hasHover = true;
                }
                else
                {
                    // Any channel other than Click or Hover counts toward the structure group.
                    hasStructure = true;
                }
            }
        }

        if (_clickGroupLabel != null)
        {
            _clickGroupLabel.SetActive(hasClick);
        }
        if (_hoverGroupLabel != null)
        {
            _hoverGroupLabel.SetActive(hasHover);
        }
        if (_structureGroupLabel != null)
        {
            _structureGroupLabel.SetActive(hasStructure);
        }

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);
    }

    /// <summary>
    /// Colliders, use labels and sub-models each need their own editor capability; every other kind
    /// needs the Interactions capability.
    /// </summary>
    private static bool CapsAllow(AuthoringComponents.Kind k)
    {
        if (k.Type == typeof(EditorColliderSet))
        {
            return EditorMode.Has(EditorCaps.Colliders);
        }

        if (k.Type == typeof(UseLabel))
        {
            return EditorMode.Has(EditorCaps.UseLabels);
        }

        if (k.Type == typeof(SubModel))
        {
            return EditorMode.Has(EditorCapsExt.SubModels);
        }

        return EditorMode.Has(EditorCaps.Interactions);
    }

    private void AddKind(string id)
    {
        AuthoringComponents.Kind kind = AuthoringComponents.ById(id);
        GameObject target = _target;
        Hide();
        // An unknown id or a missing target still leaves the popup closed, since Hide has already
        // run.
        if (kind == null || target == null)
        {
            return;
        }

        RuntimeModelIo editor = EditorServices.Get<RuntimeModelIo>();
        AuthoringComponents.Add(editor, target, kind);
        InspectorPanel panel = EditorServices.Get<InspectorPanel>();
        if (panel != null)
        {
            panel.RequestRefresh();
        }

        if (editor != null)
        {
            editor.SetStatusMessage(ModelViewLocalization.Format(
                "model_editor.add_component.added", "Added {0}.",
                ModelViewLocalization.Get(kind.LabelKey, kind.LabelFallback)));
        }
    }

    private void PositionPanel(Vector2 screenPos)
    {
        RectTransform host = _panel.parent as RectTransform;
        if (host == null)
        {
            return;
        }

        Canvas canvas = GetComponentInParent<Canvas>();
        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? canvas.worldCamera
            : null;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(host, screenPos, cam, out Vector2 local))
        {
            return;
        }

        // Keeps local.x in [-half.x, half.x - panel width] and local.y in [-half.y, half.y - panel
        // height]. With an 800x600 host and a 200x150 panel, a point at (350, -320) becomes (200,
        // -300). The Max calls run last, so a panel larger than its host sticks to the negative
        // edge.
        Vector2 half = host.rect.size * 0.5f;
        local.x = Mathf.Min(local.x, half.x - _panel.rect.width);
        local.x = Mathf.Max(local.x, -half.x);
        local.y = Mathf.Min(local.y, half.y - _panel.rect.height);
        local.y = Mathf.Max(local.y, -half.y);
        _panel.anchoredPosition = local;
    }
}
