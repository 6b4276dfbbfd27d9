using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Right-click context menu for the selected <see cref="SceneObject"/>, opened around the cursor.
/// Every action it fires on the menu's subject is wrapped in try/finally so the subject is cleared
/// again even if the action throws.
/// </summary>
public class ContextMenuController : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake. The static Show, ShowScene and HideNow calls do nothing while
    /// it is null.
    /// </summary>
    public static ContextMenuController Instance;

    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private SceneHierarchyPanel _hierarchy;
    // Two mutually-exclusive menus over the same viewport: the per-object one (duplicate / rename
    // / hide / delete / focus / isolate) and the empty-space "scene" one (add primitives and
    // lights / import a model / select everything). Exactly one is visible at a time.
    [SerializeField] private GameObject _root;
    [SerializeField] private RectTransform _panel;
    [SerializeField] private Button _backdrop;
    [SerializeField] private Button _duplicateButton;
    [SerializeField] private Button _renameButton;
    [SerializeField] private Button _hideButton;
    [SerializeField] private TMP_Text _hideLabel;
    [SerializeField] private Button _deleteButton;
    [SerializeField] private Button _focusButton;
    [SerializeField] private Button _isolateButton;
    [Header("Empty-space (scene) menu — shown when the right-click hits nothing")]
    [SerializeField] private RectTransform _scenePanel;
    [SerializeField] private Button _addBoxButton;
    [SerializeField] private Button _addSphereButton;
    [SerializeField] private Button _addPlaneButton;
    [SerializeField] private Button _addCylinderButton;
    [SerializeField] private Button _addQuadButton;
    [SerializeField] private Button _addDirLightButton;
    [SerializeField] private Button _addPointLightButton;
    [SerializeField] private Button _addSpotLightButton;
    [SerializeField] private Button _importButton;
    [SerializeField] private Button _selectAllButton;
    private SceneObject _target;
    private Vector3 _spawnPoint;

    private void Awake()
    {
        Instance = this;
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (_hierarchy == null)
        {
            _hierarchy = EditorServices.Get<SceneHierarchyPanel>();
        }
        if (_backdrop != null)
        {
            _backdrop.onClick.AddListener(Hide);
        }
        if (_duplicateButton != null)
        {
            _duplicateButton.onClick.AddListener(() => Run(() => _editor.DuplicateSelection()));
        }
        if (_renameButton != null)
        {
            _renameButton.onClick.AddListener(() => Run(() =>
            {
                if (_hierarchy != null)
                {
                    _hierarchy.BeginRenameFor(_target);
                }
            }));
        }
        if (_hideButton != null)
        {
            _hideButton.onClick.AddListener(() => Run(ToggleHidden));
        }
        if (_deleteButton != null)
        {
            _deleteButton.onClick.AddListener(() => Run(() => _editor.OnRemoveModelClicked()));
        }
        if (_focusButton != null)
        {
            _focusButton.onClick.AddListener(() => Run(() => _editor.FocusSelection()));
        }
        if (_isolateButton != null)
        {
            _isolateButton.onClick.AddListener(() => Run(() => { if (_hierarchy != null) _hierarchy.OnIsolateClicked(); }));
        }
        // The scene-menu actions read _spawnPoint at click time, so they use the point from the
        // latest ShowScene. With no SceneObjectController registered, the click does nothing.
        if (_addBoxButton != null) _addBoxButton.onClick.AddListener(() => Run(() => Soc()?.AddPrimitiveAt(PrimitiveType.Cube, _spawnPoint)));
        if (_addSphereButton != null) _addSphereButton.onClick.AddListener(() => Run(() => Soc()?.AddPrimitiveAt(PrimitiveType.Sphere, _spawnPoint)));
        if (_addPlaneButton != null) _addPlaneButton.onClick.AddListener(() => Run(() => Soc()?.AddPrimitiveAt(PrimitiveType.Plane, _spawnPoint)));
        if (_addCylinderButton != null) _addCylinderButton.onClick.AddListener(() => Run(() => Soc()?.AddPrimitiveAt(PrimitiveType.Cylinder, _spawnPoint)));
        if (_addQuadButton != null) _addQuadButton.onClick.AddListener(() => Run(() => Soc()?.AddPrimitiveAt(PrimitiveType.Quad, _spawnPoint)));
        // Lights are raised above the clicked point: directional by 3 units, point and spot by 2.
        if (_addDirLightButton != null) _addDirLightButton.onClick.AddListener(() => Run(() => Soc()?.AddLightAt(LightType.Directional, _spawnPoint + Vector3.up * 3f)));
        if (_addPointLightButton != null) _addPointLightButton.onClick.AddListener(() => Run(() => Soc()?.AddLightAt(LightType.Point, _spawnPoint + Vector3.up * 2f)));
        if (_addSpotLightButton != null) _addSpotLightButton.onClick.AddListener(() => Run(() => Soc()?.AddLightAt(LightType.Spot, _spawnPoint + Vector3.up * 2f)));

        WebFilePicker.Mark(_importButton, WebFilePicker.Kind.Model);
        if (_importButton != null)
        {
            _importButton.onClick.AddListener(() => Run(() => _editor.OnAddModelClicked()));
        }
        if (_selectAllButton != null)
        {
            _selectAllButton.onClick.AddListener(() => Run(() => _editor.SelectAll()));
        }
        if (_root != null)
        {
            // The menu starts hidden. IsOpen stays false until a Show call.
            _root.SetActive(false);
        }
    }

    private static SceneObjectController Soc()
    {
        return EditorServices.Get<SceneObjectController>();
    }

    private void OnDestroy()
    {
        // Clearing only when this is the registered instance keeps a newer instance's registration
        // intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Open the per-object menu at a screen position (pivot = the click), with the given object as
    /// the subject.
    /// </summary>
    public static void Show(SceneObject target, Vector2 screenPos)
    {
        if (Instance != null)
        {
            Instance.ShowInternal(target, screenPos);
        }
    }

    /// <summary>
    /// Open the empty-space menu instead — add primitives and lights, import a model, select
    /// everything.
    /// </summary>
    public static void ShowScene(Vector2 screenPos, Vector3 spawnPoint)
    {
        if (Instance != null)
        {
            Instance.ShowSceneInternal(screenPos, spawnPoint);
        }
    }

    private void ShowInternal(SceneObject target, Vector2 screenPos)
    {
        // With a missing target or reference, the menu doesn't open and the current selection is
        // left as it is.
        if (target == null || _root == null || _editor == null)
        {
            return;
        }
        _target = target;
        // Right-click selects the object under the cursor unless it's already selected, so a
        // multi-selection survives.
        if (target.Root != null && !_editor.Selection.Contains(target.Root))
        {
            _editor.Selection.Select(target.Root);
        }
        if (_hideLabel != null)
        {
            // The label offers the opposite of the current state, so a hidden object shows "Show".
            _hideLabel.text = target.Hidden ? ModelViewLocalization.Get("model_editor.contextmenu.show", "Show") : ModelViewLocalization.Get("model_editor.contextmenu.hide", "Hide");
        }
        _root.SetActive(true);
        if (_panel != null) _panel.gameObject.SetActive(true);
        if (_scenePanel != null) _scenePanel.gameObject.SetActive(false);
        PositionPanel(_panel, screenPos);
    }

    private void ShowSceneInternal(Vector2 screenPos, Vector3 spawnPoint)
    {
        if (_root == null || _editor == null || _scenePanel == null)
        {
            return;
        }
        // The scene menu has no subject. This clears any object left over from an earlier
        // per-object menu.
        _target = null;
        _spawnPoint = spawnPoint;
        _root.SetActive(true);
        if (_panel != null) _panel.gameObject.SetActive(false);
        _scenePanel.gameObject.SetActive(true);
        PositionPanel(_scenePanel, screenPos);
    }

    /// <summary>
    /// Place a context panel at the click, clamped so it stays inside its parent.
    /// </summary>
    private void PositionPanel(RectTransform panel, Vector2 screenPos)
    {
        if (panel == null)
        {
            return;
        }
        RectTransform parent = panel.parent as RectTransform;
        Vector2 local;
        Canvas canvas = GetComponentInParent<Canvas>();
        // Overlay canvases need a null camera for the screen-to-local conversion. The other render
        // modes use the canvas camera.
        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        // If the point can't be mapped into the parent, the panel keeps its previous position.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, cam, out local))
        {
            // Only the right and bottom edges are clamped, assuming the parent's pivot is centred
            // and the panel extends right and down from the click. Example: parent 800x600 gives
            // half (400,300). A 200x150 panel gets x capped at 200 and y floored at -150.
            Vector2 half = parent.rect.size * 0.5f;
            local.x = Mathf.Min(local.x, half.x - panel.rect.width);
            local.y = Mathf.Max(local.y, -half.y + panel.rect.height);
            panel.anchoredPosition = local;
        }
    }

    private void ToggleHidden()
    {
        if (_target == null)
        {
            return;
        }
        // The state flips first, and the command records the resulting state.
        _target.SetHidden(!_target.Hidden);
        // Undoable.
        if (_editor != null)
        {
            _editor.Undo.Record(new HideCommand(_target, _target.Hidden));
        }
        // A newly hidden object leaves the selection, so later selection actions skip it.
        if (_target.Hidden && _target.Root != null)
        {
            _editor.Selection.Remove(_target.Root);
        }
        _editor.SetStatusMessage(_target.Hidden ? ModelViewLocalization.Format("model_editor.status.object_hidden", "Hidden '{0}'.", _target.DisplayName) : ModelViewLocalization.Format("model_editor.status.object_shown", "Shown '{0}'.", _target.DisplayName));
    }

    /// <summary>
    /// Guarded dispatch — the menu's subject is live only while an action runs, so a throwing
    /// action can never leave it set. The subject is cleared in a finally.
    /// </summary>
    private void Run(System.Action action)
    {
        // Hide() clears _target, so the subject is saved and restored around it. The menu is
        // already closed when the action runs, but the action can still see its subject.
        SceneObject saved = _target;
        Hide();
        _target = saved;
        try
        {
            action?.Invoke();
        }
        finally
        {
            _target = null;
        }
    }

    /// <summary>True while either context menu is showing.</summary>
    public static bool IsOpen => Instance != null && Instance._root != null && Instance._root.activeSelf;

    /// <summary>Close the context menu if it's open.</summary>
    public static void HideNow()
    {
        if (Instance != null)
        {
            Instance.Hide();
        }
    }

    public void Hide()
    {
        // Any Run issued after this, without a new Show, sees a null subject.
        _target = null;
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }
}
