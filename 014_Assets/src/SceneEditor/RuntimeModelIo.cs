/*
 * Runtime scene editor hub holding the document, selection and undo service that the other
 * RuntimeModelIo parts share. Outside play mode, Update handles hotkeys each frame and then routes
 * either touch or mouse input into gizmo drags, click and box selection, and the right-click menu.
 * Imports read picked or dropped items into bytes, sort them into models, zips and images, load
 * each through ModelAssetLoader, and RegisterPlacedModel adds every result to SceneController, the
 * document, the library, autosave and undo while queuing a health report. Long operations set
 * _busy, and most entry points check it to refuse overlapping work. Removal is soft and kept for
 * undo, while clears and immediate removals destroy materials and wipe the undo history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using GLTFast;
using DORVILIN.UI;
using TriLibCore;
using TriLibCore.SFB;
using TMPro;
using UnityEngine;

/// <summary>
/// Scene editor controller for runtime model import/export. Buttons call
/// OnAddModelClicked / OnClearSceneClicked / OnExportSceneClicked via UnityEvents.
///
/// Also handles scene selection: with no UI touches, left-click picks the closest
/// model (or light helper) under the cursor, outside play mode.
/// </summary>
public partial class RuntimeModelIo : MonoBehaviour
{
    // ------------------------------------------------------------------ scene selection

    private readonly SelectionService _selection = new SelectionService();
    /// <summary>
    /// Holds every scene object kind plus the asset Library, which the other RuntimeModelIo parts
    /// also read.
    /// </summary>
    private readonly SceneDocument _document = new SceneDocument();
    private readonly UndoRedoService _undo = new UndoRedoService(100);
    /// <summary>Distance the keyboard arrow keys move the selection per press (Shift = x10).</summary>
    public float NudgeStep = 0.1f;
    /// <summary>
    /// Serialized settings passed to SceneGlbExporter when the scene is exported.
    /// </summary>
    [SerializeField] private ExportOptimizationSettings _exportOptimization = new ExportOptimizationSettings();

    public SelectionService Selection => _selection;
    public SceneDocument Document => _document;
    public UndoRedoService Undo => _undo;
    public ExportOptimizationSettings ExportOptimization => _exportOptimization;
    public event Action<string> ImportStarted;
    public event Action ImportFinished;

    [SerializeField] private ModelSceneController _sceneController;
    [SerializeField] private GizmoController _gizmos;
    [SerializeField] private Camera _camera;
    [SerializeField] private TMP_Text _statusText;

    /// <summary>
    /// Uses the serialized reference first and otherwise asks EditorServices. A successful lookup
    /// is cached, and a failed one is retried on the next access.
    /// </summary>
    private ModelSceneController SceneController =>
        _sceneController != null ? _sceneController : (_sceneController = EditorServices.Get<ModelSceneController>());

    /// <summary>
    /// Falls back from the assigned camera to Camera.main and then to the first Camera found. The
    /// result is cached, so later frames skip the search.
    /// </summary>
    private Camera Cam =>
        _camera != null
            ? _camera
            : (_camera = Camera.main != null ? Camera.main : FindFirstObjectByType<Camera>());

    private ModelAssetLoader _loader;
    private ModelCameraController _camController;
    /// <summary>
    /// The loader is created on first use. A failed config resolve is swallowed, and the loader is
    /// then built with a null config.
    /// </summary>
    private ModelAssetLoader Loader
    {
        get
        {
            if (_loader == null)
            {
                GameGeneralConfig config = null;
                try { config = ServiceLocator.Resolve<GameGeneralConfig>(); }
                catch { }
                _loader = new ModelAssetLoader(config);
            }
            return _loader;
        }
    }

    /// <summary>
    /// Set for the whole run of imports, exports, placements, duplications and mirrors; most public
    /// entry points return early while it is set.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shared by the mouse and touch paths; it marks a live gizmo drag whose release must record an
    /// undo command.
    /// </summary>
    private bool _draggingGizmo;

    // Touch:
    //  - Drag starting ON the gizmo moves the selection.
    //  - Tap on a model selects it.
    //  - ~0.5 s press on a model additively toggles it into the selection.
    private float _touchStartTime;
    /// <summary>
    /// Screen position of the touch-down, used to tell a tap from a camera drag.
    /// </summary>
    private Vector2 _touchStartPos;
    /// <summary>
    /// True while a single-finger touch may still become a tap or a long press.
    /// </summary>
    private bool _touchPending;
    /// <summary>
    /// Keeps a long press from toggling the selection again and stops the release from also
    /// counting as a tap.
    /// </summary>
    private bool _longPressFired;

    /// <summary>
    /// Seconds a finger must stay within TapMaxMovePixels before the press toggles the selection.
    /// </summary>
    private const float LongPressSeconds = 0.5f;
    /// <summary>
    /// Moving a touch more than 20 pixels from its start turns it into a camera drag, and it no
    /// longer selects.
    /// </summary>
    private const float TapMaxMovePixels = 20f;
    /// <summary>
    /// Lowercase entries; GetExtension lowercases names before they are compared.
    /// </summary>
    private static readonly HashSet<string> ModelExtensions = new HashSet<string> { "fbx", "glb", "gltf" };
    /// <summary>
    /// Every duplicate is offset by half a unit on x and z so it does not sit exactly on its
    /// source.
    /// </summary>
    private static readonly Vector3 DuplicateOffset = new Vector3(0.5f, 0f, 0.5f);
    /// <summary>
    /// Set by DiscardCurrentImport and consumed in LoadPickedAsync's finally, which then removes
    /// the models that import added.
    /// </summary>
    private bool _discardImport;
    /// <summary>
    /// Ignored when no import is running, so a stale request cannot wipe a later import.
    /// </summary>
    public void DiscardCurrentImport() { if (_busy) _discardImport = true; }

    private void Awake()
    {
        // Adds a DragDropImport on the same GameObject when none is there yet.
        if (GetComponent<DragDropImport>() == null) gameObject.AddComponent<DragDropImport>();
    }

    private void Start()
    {
        // Passes this component and the name of OnAddModelClicked to WebFilePicker for model
        // picks.
        WebFilePicker.MarkPersistentTargets(this, nameof(OnAddModelClicked), WebFilePicker.Kind.Model);
    }

    private void Update()
    {
        Camera cam = Cam;
        // Without any camera there is nothing to pick against, so input is ignored for the frame.
        if (cam == null) return;
        if (PlayModeController.Active)
        {
            return; // play mode owns input; the edit gizmos/selection stay idle.
        }

        HandleHotkeys();

        TransformGizmo gizmo = _gizmos != null ? _gizmos.ActiveGizmo : null;

        // Touch frames skip the mouse path entirely, so a touch never also counts as a mouse
        // click.
        if (Input.touchCount > 0)
        {
            HandleTouch(cam, gizmo);
            return;
        }
        HandleMouse(cam, gizmo);
    }

    // ------------------------------------------------------------------ input

    private bool _pendingSelect;     // primary pressed on empty space or a model
    private bool _boxSelecting;      // becomes a screen-space selection box once dragged
    private Vector2 _pressPos;
    /// <summary>
    /// A press has to travel more than 8 pixels before it becomes a box selection.
    /// </summary>
    private const float BoxSelectThresholdPixels = 8f;

    private void HandleMouse(Camera cam, TransformGizmo gizmo)
    {
        // The return also skips the right-click handling further down.
        if (PointerRouter.ModalActive()) return; // a dialog owns the frame
        if (Input.GetMouseButtonDown(0))
        {
            // A press another pointer layer has claimed is left alone entirely.
            if (!PointerRouter.ClaimAllowed(PointerRouter.Priority.Scene)) return;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            // The mouse path passes false for the over-UI flag; PointerArbiter picks between
            // starting a gizmo drag and a pending select.
            PointerAction act = PointerArbiter.Resolve(false, gizmo, _selection.HasSelection, ray);
            if (act == PointerAction.BeginGizmoDrag) _draggingGizmo = true;
            else if (act == PointerAction.Select)
            {
                _pendingSelect = true;
                _pressPos = Input.mousePosition;
            }
        }
        else if (_draggingGizmo && Input.GetMouseButton(0))
        {
            if (gizmo != null) gizmo.UpdateDrag(cam.ScreenPointToRay(Input.mousePosition));
        }
        else if (_pendingSelect && Input.GetMouseButton(0))
        {
            // A box starts only with the MultiSelect capability and once the press has moved past
            // the threshold. After that it stays a box until release.
            if (!_boxSelecting && EditorMode.Has(EditorCaps.MultiSelect)
                && ((Vector2)Input.mousePosition - _pressPos).magnitude > BoxSelectThresholdPixels)
            {
                _boxSelecting = true;
            }

            if (_boxSelecting) BoxSelectVisual.Show(_pressPos, Input.mousePosition);
        }

        // Release does exactly one thing: ends a gizmo drag, applies a box, or performs a click
        // select, in that order of priority.
        if (Input.GetMouseButtonUp(0))
        {
            if (_draggingGizmo)
            {
                if (gizmo != null)
                {
                    // The undo command is built before EndDrag, while the gizmo still holds the
                    // drag's start state.
                    IEditorCommand cmd = gizmo.BuildUndoCommand();
                    gizmo.EndDrag();
                    _undo.Record(cmd);
                }
                _draggingGizmo = false;
            }
            else if (_boxSelecting)
            {
                BoxSelectVisual.Hide();
                ApplyBoxSelect(cam, _pressPos, Input.mousePosition);
            }
            else if (_pendingSelect)
            {
                SelectAtRay(cam.ScreenPointToRay(Input.mousePosition));
            }

            // Both flags are cleared on every left release, whatever branch ran.
            _pendingSelect = false;
            _boxSelecting = false;
        }

        // Right-click context menu: open on release with minimal movement,
        // only when nothing else owns the frame.
        if (Input.GetMouseButtonDown(1))
        {
            _rightPressPos = Input.mousePosition;
            // Right-pressing while the menu is open closes it and still arms this press, so a
            // still release reopens the menu at the new spot.
            bool toggle = ContextMenuController.IsOpen;
            if (toggle) ContextMenuController.HideNow();
            _rightPending = EditorMode.Has(EditorCaps.ContextMenu)
                            && (toggle || PointerRouter.ClaimAllowed(PointerRouter.Priority.Scene));
        }
        else if (_rightPending && Input.GetMouseButtonUp(1))
        {
            _rightPending = false;
            // A right drag longer than 6 pixels is treated as camera movement and opens no menu.
            if (((Vector2)Input.mousePosition - _rightPressPos).magnitude > RightDragThresholdPixels) return;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            if (TryPickAtRay(ray, out GameObject pickedGo))
            {
                SceneObject obj = _document.FindObject(pickedGo);
                if (obj != null) ContextMenuController.Show(obj, Input.mousePosition);
            }
            else
            {
                // The default point is 5 units ahead of the camera, used when the ray misses the
                // ground plane.
                Vector3 at = cam.transform.position + cam.transform.forward * 5f;
                if (Mathf.Abs(ray.direction.y) > 0.0001f)
                {
                    // Intersects the ray with the plane y = 0. Example: origin y = 10 and
                    // direction y = −0.5 give t = 20; hits behind the camera or 500 or more units
                    // away keep the default.
                    float t = -ray.origin.y / ray.direction.y;
                    if (t > 0f && t < 500f) at = ray.GetPoint(t);
                }
                ContextMenuController.ShowScene(Input.mousePosition, at);
            }
        }
    }

    private bool _rightPending;
    private Vector2 _rightPressPos;
    private const float RightDragThresholdPixels = 6f;

    /// <summary>
    /// Selects objects whose bounds centre projects inside the dragged rectangle, with the corners
    /// normalised so a drag in any direction works.
    /// </summary>
    private void ApplyBoxSelect(Camera cam, Vector2 a, Vector2 b)
    {
        Vector2 min = Vector2.Min(a, b);
        Vector2 max = Vector2.Max(a, b);
        bool additive = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
                        || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

        var hits = new List<GameObject>();
        IReadOnlyList<SceneObject> objects = _document.Objects;
        for (int i = 0; i < objects.Count; i++)
        {
            SceneObject obj = objects[i];
            if (obj == null || obj.Root == null || obj.Hidden) continue;
            if (!ArrangeTools.TryGetBounds(obj.Root, out Bounds b2)) continue;
            // Only the bounds centre is tested, so an object partly inside the box whose centre
            // falls outside is not selected.
            Vector3 sp = cam.WorldToScreenPoint(b2.center);
            if (sp.z <= 0f) continue; // behind the camera
            if (sp.x < min.x || sp.x > max.x || sp.y < min.y || sp.y > max.y) continue;
            hits.Add(obj.Root);
        }

        // Additive mode only adds: Toggle runs just for objects not yet selected, so a box never
        // deselects anything.
        if (additive)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                if (!_selection.Contains(hits[i])) _selection.Toggle(hits[i]);
            }
        }
        else if (hits.Count > 0)
        {
            _selection.SetMany(hits);
        }
        else
        {
            // A non-additive box that catches nothing clears the selection.
            _selection.Clear();
        }

        SetStatus(hits.Count > 0
            ? ModelViewLocalization.Format("model_editor.status.box_selected", "Box-selected {0} object(s).", hits.Count)
            : ModelViewLocalization.Get("model_editor.status.box_select_empty", "Box select: nothing inside."));
    }

    private void HandleTouch(Camera cam, TransformGizmo gizmo)
    {
        // Any finger count other than one ends our gesture and leaves the frame to the camera.
        if (Input.touchCount != 1) { CancelTouchGesture(); return; } // a 2nd finger is a camera gesture, not ours
        Touch t = Input.GetTouch(0);

        switch (t.phase)
        {
            case TouchPhase.Began:
            {
                _touchPending = false;
                _longPressFired = false;
                _touchStartTime = Time.unscaledTime;
                _touchStartPos = t.position;

                Ray ray = cam.ScreenPointToRay(t.position);
                // Unlike the mouse path, touch passes a real over-UI test for this finger.
                PointerAction act = PointerArbiter.Resolve(IsPointerOverUiTouch(t.fingerId), gizmo, _selection.HasSelection, ray);
                if (act == PointerAction.BeginGizmoDrag)
                {
                    _draggingGizmo = true;
                    // The camera controller is flagged for the whole gizmo drag and cleared again
                    // on release or cancel.
                    SetCameraDrag(true);
                }
                else if (act == PointerAction.Select)
                    _touchPending = true;
                break;
            }
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                if (_draggingGizmo)
                {
                    if (gizmo != null) gizmo.UpdateDrag(cam.ScreenPointToRay(t.position));
                }
                else if (_touchPending)
                {
                    // Past 20 pixels the pending tap is dropped, and the rest of the touch belongs
                    // to the camera.
                    if ((t.position - _touchStartPos).magnitude > TapMaxMovePixels)
                        _touchPending = false; // it's a camera drag now
                    else if (!_longPressFired && Time.unscaledTime - _touchStartTime >= LongPressSeconds)
                    {
                        _longPressFired = true;
                        Ray ray = cam.ScreenPointToRay(t.position);
                        SelectAtRay(ray, true);
                    }
                }
                break;
            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                if (_draggingGizmo)
                {
                    if (gizmo != null)
                    {
                        IEditorCommand cmd = gizmo.BuildUndoCommand();
                        gizmo.EndDrag();
                        _undo.Record(cmd);
                    }
                    _draggingGizmo = false;
                    SetCameraDrag(false);
                }
                else if (_touchPending && !_longPressFired && (t.position - _touchStartPos).magnitude <= TapMaxMovePixels)
                {
                    Ray ray = cam.ScreenPointToRay(t.position);
                    SelectAtRay(ray, false);
                }
                _touchPending = false;
                _longPressFired = false;
                break;
        }
    }

    /// <summary>
    /// The single-finger gesture ended abnormally (a second finger or none): release
    /// everything silently — no orphan gizmo drag, no camera drag (the selection is
    /// left untouched; nothing was picked).
    /// </summary>
    private void CancelTouchGesture()
    {
        // The drag is ended without building or recording an undo command.
        if (_draggingGizmo)
        {
            TransformGizmo gizmo = _gizmos != null ? _gizmos.ActiveGizmo : null;
            if (gizmo != null) gizmo.EndDrag();
            _draggingGizmo = false;
            SetCameraDrag(false);
        }
        _touchPending = false;
        _longPressFired = false;
    }

    private void SetCameraDrag(bool active)
    {
        // Looked up on first use and cached; FocusSelection shares the same field.
        if (_camController == null) _camController = EditorServices.Get<ModelCameraController>();
        if (_camController != null) _camController.ExternalDragActive = active;
    }

    private static bool IsPointerOverUiTouch(int fingerId)
    {
        // Checks the finger's own pointer id, so UI under another finger does not count.
        return UnityEngine.EventSystems.EventSystem.current != null
            && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(fingerId);
    }

    // ------------------------------------------------------------------ hotkeys (editor only over the idle scene)

    private void HandleHotkeys()
    {
        if (IsTypingInInputField()) return; // never steal keys from text fields

        bool modifier = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                        || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        if (modifier)
        {
            // Each handled shortcut returns, so for example ctrl+D does not also trigger the
            // plain-key actions below.
            if (Input.GetKeyDown(KeyCode.Z)) { _undo.Undo(); SetStatus(ModelViewLocalization.Get("model_editor.status.undo", "Undo.")); return; }
            if (Input.GetKeyDown(KeyCode.Y)) { _undo.Redo(); SetStatus(ModelViewLocalization.Get("model_editor.status.redo", "Redo.")); return; }
            if (Input.GetKeyDown(KeyCode.A) && EditorMode.Has(EditorCaps.MultiSelect)) { SelectAll(); return; }
            if (Input.GetKeyDown(KeyCode.D) && EditorMode.Has(EditorCaps.Duplicate)) { DuplicateSelection(); return; }
            if (Input.GetKeyDown(KeyCode.G) && EditorMode.Has(EditorCaps.Groups))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) UngroupSelection();
                else GroupSelection();
                return;
            }
        }

        // Escape and Delete are read whether or not a modifier is held.
        if (Input.GetKeyDown(KeyCode.Escape)) _selection.Clear();
        if (Input.GetKeyDown(KeyCode.Delete) && _selection.HasSelection) OnRemoveModelClicked();

        if (Input.GetKeyDown(KeyCode.F))
        {
            FocusSelection();
        }

        // Requires the Arrange capability. The status reports how many objects moved, or that they
        // were already grounded.
        if (Input.GetKeyDown(KeyCode.End) && _selection.HasSelection && EditorMode.Has(EditorCaps.Arrange))
        {
            int snapped = ArrangeTools.SnapToGround(this);
            SetStatus(snapped > 0
                ? ModelViewLocalization.Format("model_editor.arrange.snapped_to_ground", "Snapped {0} object(s) to ground.", snapped)
                : ModelViewLocalization.Get("model_editor.arrange.snap_already_grounded", "Snap: already grounded."));
        }

        // Arrow-key nudge (XZ) + PageUp/PageDown (Y), one NudgeStep per press, Shift = x10.
        if (_selection.HasSelection && EditorMode.Has(EditorCaps.Arrange))
        {
            bool fast = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Example: NudgeStep 0.1 moves 0.1 units per press, or 1.0 with Shift held.
            float step = NudgeStep * (fast ? 10f : 1f);
            Vector3 nudge = Vector3.zero;
            // The else-if chain moves along a single direction per frame; when several keys go
            // down together, the earliest in the chain wins.
            if (Input.GetKeyDown(KeyCode.LeftArrow)) nudge.x = -step;
            else if (Input.GetKeyDown(KeyCode.RightArrow)) nudge.x = step;
            else if (Input.GetKeyDown(KeyCode.UpArrow)) nudge.z = step;
            else if (Input.GetKeyDown(KeyCode.DownArrow)) nudge.z = -step;
            else if (Input.GetKeyDown(KeyCode.PageUp)) nudge.y = step;
            else if (Input.GetKeyDown(KeyCode.PageDown)) nudge.y = -step;
            if (nudge != Vector3.zero) ArrangeTools.Nudge(this, nudge);
        }
    }

    private static bool IsTypingInInputField()
    {
        return PointerRouter.TypingInField();
    }

    // ------------------------------------------------------------------ selection ops

    public void SelectAll()
    {
        // Selects whatever SceneController lists as runtime models, with destroyed entries
        // filtered out.
        IReadOnlyList<GameObject> all = SceneController != null ? SceneController.RuntimeModels : null;
        if (all == null) return;
        var list = new List<GameObject>();
        for (int i = 0; i < all.Count; i++)
            if (all[i] != null) list.Add(all[i]);
        _selection.SetMany(list);
        SetStatus(ModelViewLocalization.Format("model_editor.status.selected_all", "Selected all ({0}).", list.Count));
    }

    /// <summary>Frame the selection under the camera (F key).</summary>
    public void FocusSelection()
    {
        if (!_selection.HasSelection) return;
        if (_camController == null) _camController = EditorServices.Get<ModelCameraController>();
        if (_camController == null) return;

        bool any = false;
        Bounds combined = default;
        IReadOnlyList<GameObject> sel = _selection.Selected;
        for (int i = 0; i < sel.Count; i++)
        {
            GameObject go = sel[i];
            if (go == null) continue;
            // GetComponentsInChildren without includeInactive leaves inactive renderers out of the
            // framed bounds.
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            for (int r = 0; r < renderers.Length; r++)
            {
                // Outline hull renderers are excluded so the outline does not enlarge the framed
                // area.
                if (renderers[r] == null || renderers[r].GetComponent<OutlineHull>() != null) continue;
                if (!any)
                {
                    combined = renderers[r].bounds;
                    any = true;
                }
                else
                {
                    combined.Encapsulate(renderers[r].bounds);
                }
            }
        }
        // When no renderer was found the camera does not move.
        if (any) _camController.FrameBounds(combined, true);
    }

    // ------------------------------------------------------------------ picking

    /// <summary>True while shift/ctrl/cmd is held: pointer events toggle instead of replace.</summary>
    private static bool IsAdditiveModifierDown()
    {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
               || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
               || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
    }

    /// <summary>Collider picking mask: every layer except NavCube.</summary>
    private static int HelperPickMask
    {
        get
        {
            // Example: NavCube on layer 8 gives a mask with every bit except bit 8. Without that
            // layer the mask covers all layers.
            int nav = LayerMask.NameToLayer("NavCube");
            return nav >= 0 ? ~(1 << nav) : ~0;
        }
    }

    /// <summary>
    /// Editor ray pick, shared by left selection and the right-click context menu:
    /// true when the ray hits a light helper or a model; sets <paramref name="picked"/>
    /// to the closest one.
    /// </summary>
    private bool TryPickAtRay(Ray ray, out GameObject picked)
    {
        picked = null;
        // hitT holds the nearest hit so far, starting with the light helper's physics distance.
        float hitT = float.MaxValue;

        // Select light helper sphere
        if (Physics.Raycast(ray, out RaycastHit lightHit, float.MaxValue, HelperPickMask))
        {
            SceneLight sl = lightHit.collider != null ? lightHit.collider.GetComponentInParent<SceneLight>() : null;
            if (sl != null)
            {
                picked = sl.gameObject;
                hitT = lightHit.distance;
            }
        }

        IReadOnlyList<GameObject> models = SceneController != null ? SceneController.RuntimeModels : null;
        if (models != null)
        {
            for (int i = 0; i < models.Count; i++)
            {
                GameObject model = models[i];
                if (model == null) continue;
                // A model replaces the current pick only when its mesh hit is strictly closer, so
                // a light and a model at the same distance keep the light.
                if (MeshRaycaster.Raycast(model, ray, out float t) && t < hitT)
                {
                    hitT = t;
                    picked = model;
                }
            }
        }

        return picked != null;
    }

    /// <summary>
    /// The modifier state is read at the moment of release.
    /// </summary>
    private void SelectAtRay(Ray ray) => SelectAtRay(ray, IsAdditiveModifierDown());

    private void SelectAtRay(Ray ray, bool additive)
    {
        TryPickAtRay(ray, out GameObject picked);

        if (picked == null)
        {
            // A left-click on empty space never deletes anything; it only deselects.
            if (!additive)
            {
                _selection.Clear();
                SetStatus(ModelViewLocalization.Get("model_editor.status.deselected", "Deselected."));
            }
            return;
        }

        if (additive)
        {
            // Contains is checked after Toggle to tell whether the object was added or removed.
            _selection.Toggle(picked);
            SetStatus(_selection.Contains(picked)
                ? ModelViewLocalization.Format("model_editor.status.added_to_selection", "Added '{0}' ({1} selected).", picked.name, _selection.Count)
                : ModelViewLocalization.Format("model_editor.status.removed_from_selection", "Removed '{0}' ({1} selected).", picked.name, _selection.Count));
        }
        else
        {
            _selection.Select(picked);
            SetStatus(ModelViewLocalization.Format("model_editor.status.selected_object", "Selected '{0}'.", picked.name));
        }
    }

    // ------------------------------------------------------------------ button handlers

    /// <summary>Add: opens the file picker and loads the picked models into the scene.</summary>
    public void OnAddModelClicked() => PickModels(ModelImportMode.Default);

    /// <summary>
    /// Used only in ReplaceActive mode by single-model imports, naming the model the next import
    /// should replace.
    /// </summary>
    public GameObject ReplaceTarget;
    /// <summary>
    /// Remembered until the picker's callback; OnFilesPicked consumes it and resets it to Default.
    /// </summary>
    private ModelImportMode _pickMode = ModelImportMode.Default;

    public void PickModels(ModelImportMode mode)
    {
        if (_busy) return;
        _pickMode = mode;
        SetStatus(ModelViewLocalization.Get("model_editor.session.opening_file_picker", "Opening file picker…"));

        ExtensionFilter[] filters = new[]
        {
            new ExtensionFilter(ModelViewLocalization.Get("model_editor.project.filter_model_archive", "Model / Archive"), WebFilePicker.ModelExtensions),
            new ExtensionFilter(ModelViewLocalization.Get("model_editor.project.filter_textures", "Textures"), WebFilePicker.ModelTextureExtensions),
            new ExtensionFilter(ModelViewLocalization.Get("model_editor.project.filter_all_files", "All Files"), new[] { "*" })
        };

        // The native file dialog escapes the canvas: give the cursor back to the OS
        // for its duration (and on cancel).
        CustomCursorHandler.BeginSystemCursor();
        // The callback gives the cursor back first and then hands the items to OnFilesPicked,
        // which handles an empty result.
        WebFilePicker.OpenFiles(WebFilePicker.Kind.Model,
            ModelViewLocalization.Get("model_editor.project.file_picker_title", "Add a model (optionally with textures) or a .zip"),
            filters, true, items => { CustomCursorHandler.EndSystemCursor(); OnFilesPicked(items); });
    }

    /// <summary>Imports items dropped onto the editor. False while another import is running.</summary>
    public bool ImportDropped(IList<ItemWithStream> items, ModelImportMode mode = ModelImportMode.Default)
    {
        // False only while busy; an empty drop returns true without doing anything.
        if (_busy) return false;
        if (items == null || items.Count == 0) return true;
        LoadPickedAsync(items, mode).Forget();
        return true;
    }

    /// <summary>Remove: soft-deletes the selected objects (groups with their contents) as one undoable step.</summary>
    public void OnRemoveModelClicked()
    {
        if (_busy) return;
        if (!_selection.HasSelection)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.status.remove_select_first", "Remove: select a model first."));
            return;
        }

        // The selection is copied before it is cleared, because clearing would empty the list
        // being read.
        var list = new List<GameObject>(_selection.Selected);
        _selection.Clear();

        SceneObjectController soc = EditorServices.Get<SceneObjectController>(); // lights + groups
        // A group is removed as its whole subtree so undo can restore it as one unit.
        var expanded = new List<GameObject>();
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = list[i];
            if (go == null) continue;
            // A group expands to its subtree first and then itself. Group G holding A and B gives
            // [A, B, G], and Contains keeps duplicates out.
            if (_document.FindObject(go) is GroupObject g)
            {
                List<SceneObject> sub = CollectGroupSubtree(g);
                for (int s = 0; s < sub.Count; s++)
                    if (sub[s].Root != null && !expanded.Contains(sub[s].Root)) expanded.Add(sub[s].Root);
            }
            if (!expanded.Contains(go)) expanded.Add(go);
        }
        list = expanded;
        var cmds = new List<IEditorCommand>();
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = list[i];
            if (go == null) continue;
            // Models are soft-detached here. Other kinds go through SceneObjectController, and
            // objects found in neither produce no command.
            ModelEntry entry = _document.FindByRoot(go);
            if (entry != null)
            {
                // Soft delete: kept alive so undo can bring it back.
                SoftDetach(go, entry);
                cmds.Add(new AddRemoveCommand(this, go, entry, entry.HasBounds, entry.Bounds, isAdd: false));
                continue;
            }

            if (soc != null)
            {
                SceneObject obj = _document.FindObject(go);
                if (obj != null)
                {
                    soc.SoftDetach(obj);
                    cmds.Add(new AddSceneObjectCommand(soc, obj, isAdd: false));
                }
            }
        }
        // A single command is recorded as is; several are wrapped in a CompositeCommand so one
        // undo restores them all.
        if (cmds.Count == 1) _undo.Record(cmds[0]);
        else if (cmds.Count > 1) _undo.Record(new CompositeCommand(cmds));

        // No model library deleting on remove: models persist in Assets.
        SetStatus(ModelViewLocalization.Format("model_editor.status.removed_objects", "Removed {0} object(s).", cmds.Count));
    }

    /// <summary>Clear: resets the scene to a clean project. Confirmed first.</summary>
    public void OnClearSceneClicked()
    {
        if (_busy) return;
        // The clear runs only from the dialog's confirm callback.
        ConfirmDialog.Show(BuildClearSceneMessage(), ClearSceneConfirmed, destructive: true);
    }

    /// <summary>Clear Scene confirmation body.</summary>
    private string BuildClearSceneMessage()
    {
        string text = ModelViewLocalization.Get("model_editor.dialog.clear_scene_confirm", "Clear scene?");
        text += "\n\n" + ModelViewLocalization.Get("model_editor.dialog.cannot_be_undone", "This cannot be undone.");
        return text;
    }

    /// <summary>Clear everything without a dialog. Undo is cleared too.</summary>
    public void ClearSceneImmediate()
    {
        ClearSceneConfirmed();
    }

    private void ClearSceneConfirmed()
    {
        // Checked here too, because ClearSceneImmediate reaches this without the dialog.
        if (_busy) return;

        _selection.Clear();

        // Owned materials are destroyed while the entries are still listed, before Clear drops
        // them.
        for (int i = 0; i < _document.Models.Count; i++)
            DestroyOwnedMaterials(_document.Models[i]);
        _document.Clear();
        if (SceneController != null) SceneController.ClearRuntimeModels();

        // Full reset to a clean project: remove every non-model item (lights, prefabs,
        // groups…) and restore the scene defaults.
        SceneObjectController soc = EditorServices.Get<SceneObjectController>();
        if (soc != null) soc.ClearAll();
        SceneSettings ss = EditorServices.Get<SceneSettings>();
        if (ss != null) SceneSettingsOps.ResetAll(ss);

        // The history is wiped because its commands refer to objects this clear has just removed.
        if (_undo != null) _undo.Clear();
        InspectorPanel insp = EditorServices.Get<InspectorPanel>();
        if (insp != null) insp.RequestRefresh();
        FreeUnusedMemory();
        SetStatus(ModelViewLocalization.Get("model_editor.status.scene_cleared", "Scene cleared — reset to a clean project."));
    }

    private void RemoveAllModelsImmediate()
    {
        // Walks backwards because RemoveModelCore removes entries from the list being walked.
        for (int i = _document.Models.Count - 1; i >= 0; i--) RemoveModelCore(_document.Models[i]);
        if (_undo != null) _undo.Clear();
        FreeUnusedMemory();
    }

    /// <summary>Removes one document model (and its owned materials) at once and clears
    /// the undo history. Returns false when the object is not in the document.</summary>
    public bool RemoveModelImmediate(GameObject root)
    {
        ModelEntry entry = root != null ? _document.FindByRoot(root) : null;
        if (entry == null) return false;
        RemoveModelCore(entry);
        if (_undo != null) _undo.Clear();
        FreeUnusedMemory();
        return true;
    }

    /// <summary>
    /// Deselects, then removes the root from ModelParking, the document, its materials and
    /// SceneController. No undo is recorded.
    /// </summary>
    private void RemoveModelCore(ModelEntry m)
    {
        _selection.Remove(m.Root);
        ModelParking.Forget(m.Root);
        _document.RemoveEntry(m);
        DestroyOwnedMaterials(m);
        if (SceneController != null && m.Root != null) SceneController.RemoveRuntimeModel(m.Root);
    }

    /// <summary>Export: pulls every model back into a .glb and downloads it.</summary>
    public void OnExportSceneClicked()
    {
        if (_busy) return;
        ExportSceneAsync().Forget();
    }

    // ------------------------------------------------------------------ coroutines

    private void OnFilesPicked(IList<ItemWithStream> items)
    {
        // The mode is read and reset first, so a later pick starts from Default.
        ModelImportMode mode = _pickMode;
        _pickMode = ModelImportMode.Default;
        if (items == null || items.Count == 0) return;
        LoadPickedAsync(items, mode).Forget();
    }

    private async UniTaskVoid LoadPickedAsync(IList<ItemWithStream> items, ModelImportMode mode = ModelImportMode.Default)
    {
        // Declared outside the try so the discard logic in finally can see whether the snapshot
        // was taken.
        HashSet<GameObject> before = null;
        _busy = true;
        _discardImport = false;
        // Health results left from a previous import are dropped before this one starts adding its
        // own.
        _pendingHealth.Clear();
        try
        {
            // A picked .zip can hold several models + textures; images picked alongside
            // models are applied to the models from their own folder.
            var models = new List<ItemWithStream>();
            var zips = new List<ItemWithStream>();
            var imageItems = new List<ItemWithStream>();   // standalone image files
            foreach (ItemWithStream item in items)
            {
                // Items without data or a name are dropped. Everything that is neither zip nor a
                // model extension, unknown types included, counts as an image.
                if (item == null || !item.HasData || string.IsNullOrWhiteSpace(item.Name)) continue;
                string ext0 = GetExtension(item.Name);
                if (ext0 == "zip") zips.Add(item);
                else if (ModelExtensions.Contains(ext0)) models.Add(item);
                else imageItems.Add(item);
            }

            // Single-model mode: unless adding, the new model replaces the ReplaceTarget
            // (ReplaceActive) or every existing model.
            bool hasModel = models.Count > 0 || zips.Count > 0;
            // Listeners receive the first zip name, else the first model name, else the first
            // image name, else an empty string.
            ImportStarted?.Invoke(hasModel
                ? (zips.Count > 0 ? zips[0].Name : models[0].Name)
                : (imageItems.Count > 0 ? imageItems[0].Name : ""));
            // With the single-model capability, a non-Add import first removes the ReplaceTarget
            // entry when found, otherwise every model. Either way the undo history is cleared.
            if (hasModel && EditorMode.Has(EditorCapsExt.SingleModel))
            {
                ModelEntry targeted = mode == ModelImportMode.ReplaceActive && ReplaceTarget != null
                    ? _document.FindByRoot(ReplaceTarget) : null;
                if (mode != ModelImportMode.Add)
                {
                    if (targeted != null)
                    {
                        RemoveModelCore(targeted);
                        if (_undo != null) _undo.Clear();
                        FreeUnusedMemory();
                    }
                    else RemoveAllModelsImmediate();
                }
            }
            // Snapshot of model roots that existed before loading; a discarded import keeps
            // exactly these.
            before = new HashSet<GameObject>();
            for (int i = 0; i < _document.Models.Count; i++)
                if (_document.Models[i].Root != null) before.Add(_document.Models[i].Root);

            // Collect any image/texture files picked alongside the model.
            var imageEntries = new List<(string dir, string name, byte[] bytes)>();
            // Images are read as textures only when a model is imported; otherwise they are stored
            // in the library further down.
            if (hasModel)
            {
                for (int i = 0; i < imageItems.Count; i++)
                {
                    byte[] ib = ReadAllBytes(imageItems[i].OpenStream());
                    if (ib != null)
                        imageEntries.Add((DirOf(imageItems[i].Name), InMemoryTextureMapper.ShortName(imageItems[i].Name), ib));
                }
            }

            // Progress total. Example: 1 zip and 2 models give 3; with no model it is the image
            // count.
            int total = hasModel ? zips.Count + models.Count : imageItems.Count;
            int done = 0;
            BusyOverlay.Show(ModelViewLocalization.Get("model_editor.status.importing", "Importing…"));
            await UniTask.Yield();   // let the overlay paint before heavy work
            int placed = 0;
            for (int i = 0; i < zips.Count; i++)
            {
                BusyOverlay.Progress(ModelViewLocalization.Format("model_editor.status.importing_progress", "Importing {0}/{1} — {2}", ++done, total, zips[i].Name));
                await UniTask.Yield();
                // Zips are imported before loose models, each with the textures TexturesFor picks
                // for its folder.
                placed += await ImportModelItemAsync(zips[i], "zip", TexturesFor(zips[i].Name, imageEntries));
            }
            for (int i = 0; i < models.Count; i++)
            {
                BusyOverlay.Progress(ModelViewLocalization.Format("model_editor.status.importing_progress", "Importing {0}/{1} — {2}", ++done, total, models[i].Name));
                await UniTask.Yield();
                placed += await ImportModelItemAsync(models[i], GetExtension(models[i].Name), TexturesFor(models[i].Name, imageEntries));
            }
            // No model picked: still store any image the user picked in Assets.
            int libTex = 0;
            if (!hasModel)
            {
                for (int i = 0; i < imageItems.Count; i++)
                {
                    BusyOverlay.Progress(ModelViewLocalization.Format("model_editor.status.importing_progress", "Importing {0}/{1} — {2}", ++done, total, imageItems[i].Name));
                    await UniTask.Yield();
                    byte[] ib = ReadAllBytes(imageItems[i].OpenStream());
                    // Empty or unreadable images are skipped; only stored ones count toward
                    // libTex.
                    if (ib != null && ib.Length > 0)
                    {
                        string id = _document.Library.AddTexture(ib, imageItems[i].Name);
                        if (!string.IsNullOrEmpty(id)) { AutosaveStore.WriteLibAsset(id, ib, null); libTex++; }
                    }
                }
            }
            if (hasModel)
            {
                // The over-budget check runs on the whole scene after the import, not just on the
                // new models.
                string over = SceneController != null ? SceneStats.OverBudgetWarning(SceneController.RuntimeModels) : null;
                int sceneTotal = SceneController != null ? SceneController.RuntimeModels.Count : 0;
                SetStatus(over == null
                    ? ModelViewLocalization.Format("model_editor.project.added_objects", "Added {0} object(s) to Assets ({1} in scene).", placed, sceneTotal)
                    : ModelViewLocalization.Format("model_editor.project.added_over_budget", "Added {0} — over budget: {1}.", placed, over));
                // The health report is shown only after model imports.
                ShowHealthReportIfNeeded();
            }
            else if (libTex > 0)
            {
                SetStatus(ModelViewLocalization.Format("model_editor.project.added_textures", "Added {0} texture(s) to Assets.", libTex));
            }
            else SetStatus(ModelViewLocalization.Get("model_editor.status.add_nothing_usable", "Add: nothing usable in the selection."));
        }
        catch (Exception e)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.status.add_error", "Add ERROR: {0}", e.Message));
            Debug.LogError("[RuntimeModelIo] Add failed: " + e);
        }
        finally
        {
            _busy = false;
            PreviewOverlay.Hide();
            BusyOverlay.Hide();
            // A discard keeps models whose roots were in the before snapshot and removes the rest;
            // without a snapshot every model is removed. Undo is cleared either way.
            if (_discardImport)
            {
                _discardImport = false; // consume the request so a later Add isn't wiped too
                if (before != null || EditorMode.Has(EditorCapsExt.SingleModel))
                {
                    for (int i = _document.Models.Count - 1; i >= 0; i--)
                        if (!(before != null && before.Contains(_document.Models[i].Root))) RemoveModelCore(_document.Models[i]);
                    if (_undo != null) _undo.Clear();
                    FreeUnusedMemory();
                }
                else RemoveAllModelsImmediate();
            }
            // Raised on every path, including errors and discards.
            ImportFinished?.Invoke();
        }
    }

    /// <summary>
    /// Returns the lowercase folder part of a path. Example: "Models\Car.fbx" gives "models"; a
    /// bare "car.fbx" gives an empty string.
    /// </summary>
    private static string DirOf(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;
        path = path.Replace('\\', '/');
        int slash = path.LastIndexOf('/');
        return slash < 0 ? string.Empty : path.Substring(0, slash).ToLowerInvariant();
    }

    /// <summary>Images from the model's own folder when any are there, otherwise all of them; null when none.</summary>
    private static Dictionary<string, byte[]> TexturesFor(string modelName, List<(string dir, string name, byte[] bytes)> images)
    {
        if (images == null || images.Count == 0) return null;
        string dir = DirOf(modelName);
        // Example: for "car/body.fbx" with images "car/a.png" and "other/b.png", only a.png is
        // used. A model without a folder gets every image.
        bool anySameDir = !string.IsNullOrEmpty(dir) && images.Exists(e => e.dir == dir);
        var dict = new Dictionary<string, byte[]>();
        foreach (var e in images)
        {
            if (anySameDir && e.dir != dir) continue;
            // Images with the same short name overwrite one another, so the last one listed wins.
            dict[e.name] = e.bytes;
        }
        return dict.Count > 0 ? dict : null;
    }

    /// <summary>
    /// Imports one picked item into the scene. '.glb' files may be project or scene
    /// containers; a .zip with several models adds one object each (FBXs get the zip's
    /// bitmaps repacked into their stored bytes).
    /// Returns the number of model roots added (0 on failure).
    /// </summary>
    private async UniTask<int> ImportModelItemAsync(ItemWithStream item, string ext,
                                                    Dictionary<string, byte[]> textures)
    {
        Transform parent = SceneController != null ? SceneController.ModelRoot : null;
        Dictionary<string, byte[]> tex = textures != null && textures.Count > 0 ? textures : null;
        string displayName = item.Name;

        // GLB bytes are checked in order: project container, then the unlocked scene-chunk
        // container, then a plain model.
        if (ext == "glb")
        {
            byte[] glb = ReadAllBytes(item.OpenStream());
            // The embedded preview, when present, stays on screen until the finally below hides
            // it.
            byte[] preview = SceneContainer.ReadPreview(glb);
            if (preview != null) PreviewOverlay.Show(preview);
            try
            {
                // Project/scene containers first.
                if (glb != null && SceneContainer.IsProject(glb))
                {
                    SetStatus(ModelViewLocalization.Format("model_editor.status.importing_project", "Importing project '{0}'…", displayName));
                    // A project import returns its own count of added objects.
                    return await ProjectSceneImporter.ImportAsync(glb, this, _document);
                }
                // The bytes SceneContainer.Unlock returns replace glb for the chunk check, the
                // load and the stored library copy.
                if (glb != null) glb = SceneContainer.Unlock(glb);
                // A GLB that carries the chunk type tested here is a scene and goes to
                // SceneGlbImporter.
                if (glb != null && GlbChunkUtil.TryExtract(glb, 810833989u, out _))
                {
                    SetStatus(ModelViewLocalization.Format("model_editor.status.importing_scene", "Importing scene '{0}'…", displayName));
                    return await SceneGlbImporter.ImportAsync(glb, Loader, SceneController, _document, displayName);
                }
                byte[] pickedBytes = glb;
                SetStatus(ModelViewLocalization.Format("model_editor.status.loading_model", "Loading '{0}'…", displayName));
                ModelAssetLoader.ModelLoadResult r = await Loader.LoadFromStreamAsync(
                    new MemoryStream(glb), displayName, "glb",
                    false, tex, "RuntimeModel", parent);
                return RegisterPlacedModel(r, displayName, pickedBytes, "glb") ? 1 : 0;
            }
            finally { PreviewOverlay.Hide(); }
        }

        if (ext == "zip")
        {
            byte[] zip = ReadAllBytes(item.OpenStream());
            (List<ZipMultiModel.Entry> models, Dictionary<string, byte[]> zipTex) = ZipMultiModel.Scan(zip);
            // Two or more models in one zip become separate objects. A zip with fewer goes to the
            // loader whole, with the archive flag set.
            if (models.Count >= 2)
            {
                // Several models in one archive: one scene object each.
                int added = 0;
                // Every model in the archive shares the zip's textures, or none when it has none.
                Dictionary<string, byte[]> zipTex2 = zipTex.Count > 0 ? zipTex : null;
                foreach (ZipMultiModel.Entry m in models)
                {
                    SetStatus(ModelViewLocalization.Format("model_editor.status.loading_model_from_zip", "Loading '{0}' (from zip)…", m.Name));
                    ModelAssetLoader.ModelLoadResult r;
                    using (var ms = new MemoryStream(m.Bytes))
                        r = await Loader.LoadFromStreamAsync(ms, m.Name, m.Ext, false, zipTex2, "RuntimeModel", parent);
                    // Keep each FBX instance self-contained: repack the zip's bitmaps with it.
                    byte[] tagBytes = m.Ext == "fbx" && zipTex2 != null
                        ? ZipMultiModel.Repack(m.Name, m.Bytes, zipTex) : m.Bytes;
                    string tagExt = m.Ext == "fbx" && zipTex2 != null ? "zip" : m.Ext;
                    if (RegisterPlacedModel(r, m.Name, tagBytes, tagExt)) added++;
                }
                return added;
            }
            else
            {
                SetStatus(ModelViewLocalization.Format("model_editor.status.loading_model", "Loading '{0}'…", displayName));
                ModelAssetLoader.ModelLoadResult r = await Loader.LoadFromStreamAsync(
                    new MemoryStream(zip), displayName, "zip",
                    true, tex, "RuntimeModel", parent);
                return RegisterPlacedModel(r, displayName, zip, "zip") ? 1 : 0;
            }
        }

        // Any other extension is loaded from its raw bytes with that extension, plus the textures
        // from its folder.
        byte[] rawBytes = ReadAllBytes(item.OpenStream());
        SetStatus(ModelViewLocalization.Format("model_editor.status.loading_model", "Loading '{0}'…", displayName));
        {
            ModelAssetLoader.ModelLoadResult one = await Loader.LoadFromStreamAsync(
                new MemoryStream(rawBytes), displayName, ext,
                false, tex, "RuntimeModel", parent);
            return RegisterPlacedModel(one, displayName, rawBytes, ext) ? 1 : 0;
        }
    }

    /// <summary>Registers a loaded model on SceneController + document + library + undo and
    /// queues its health analysis. False when the import produced nothing.</summary>
    private bool RegisterPlacedModel(ModelAssetLoader.ModelLoadResult result, string displayName,
                                      byte[] pickedBytes, string ext)
    {
        // Returns false without touching the document or undo when the load produced no wrapper.
        if (result == null || result.Wrapper == null || SceneController == null) return false;

        SceneController.AddRuntimeModel(result.Wrapper, result.HasBounds, result.Bounds);
        // Example: "Models/car.fbx" gives the entry name "car" and SourceFileName "car.fbx"; a
        // dot-less "car" loaded as glb gets "car.glb".
        string idName = Path.GetFileNameWithoutExtension(displayName ?? "");
        if (string.IsNullOrEmpty(idName)) idName = displayName;
        ModelEntry placed = _document.Add(idName, result.Wrapper, result.HasBounds, result.Bounds);
        placed.SourceFileName = displayName != null && displayName.Contains(".") ? Path.GetFileName(displayName) : idName + "." + ext;
        if (pickedBytes != null && placed.Root != null)
        {
            var snap = new List<GameObject>();
            snap.Add(placed.Root);
            byte[] thumb = ThumbnailCapture.CaptureJpg(snap, 256, 80);
            // The library id is stored on the entry and keys the autosave write of the same bytes
            // and thumbnail.
            placed.AssetId = _document.Library.AddModel(pickedBytes, idName, thumb, ext);
            AutosaveStore.WriteLibAsset(placed.AssetId, pickedBytes, thumb);
        }
        _undo.Record(new AddRemoveCommand(this, result.Wrapper, placed, result.HasBounds, result.Bounds, isAdd: true));
        // Health results pile up in _pendingHealth until ShowHealthReportIfNeeded reports and
        // clears them.
        _pendingHealth.Add(ModelHealthReport.Analyze(result.Wrapper, displayName));
        return true;
    }

    private async UniTaskVoid ExportSceneAsync()
    {
        _busy = true;
        try
        {
            // Returning here still runs the finally, which resets _busy.
            if (_document.Count == 0)
            {
                SetStatus(ModelViewLocalization.Get("model_editor.export.scene_empty", "Export: the scene is empty."));
                return;
            }

            SetStatus(ModelViewLocalization.Format("model_editor.export.exporting", "Exporting scene ({0} model(s))…", _document.Count));
            GlbExportResult result;
            // ModelParking.ExposeAll is held only for the export and disposed as soon as it
            // finishes.
            using (ModelParking.ExposeAll()) result = await SceneGlbExporter.ExportAsync(_document, _exportOptimization);
            // No bytes means failure, and the exporter's log becomes the message.
            if (result.Bytes == null || result.Bytes.Length == 0)
            {
                SetStatus(ModelViewLocalization.Format("model_editor.export.failed", "Export FAILED: {0}", result.Log));
                return;
            }

            // Sizes are shown in whole KB by integer division: 1,536,000 bytes show as 1500 KB.
            SetStatus(ModelViewLocalization.Format("model_editor.export.downloading", "Exported {0} KB — downloading…", result.Bytes.Length / 1024));
            string fileName = ProjectCacheService.SuggestedFileName("glb");
            RuntimeFileDownloader.Download(fileName, result.Bytes);
            SetStatus(ModelViewLocalization.Format("model_editor.export.downloaded_named", "Downloaded {0} ({1} KB).", fileName, result.Bytes.Length / 1024));
        }
        catch (Exception ex)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.export.error", "Export ERROR: {0}", ex.Message));
            Debug.LogError("[RuntimeModelIo] Export failed: " + ex);
        }
        finally
        {
            FreeUnusedMemory();
            _busy = false;
        }
    }
    // ------------------------------------------------------------------ status

    private void SetStatus(string message)
    {
        // The label is optional, but every message also goes to the console.
        if (_statusText != null) _statusText.text = message;
        Debug.Log("[RuntimeModelIo] " + message);
    }

    /// <summary>Public proxy for SetStatus.</summary>
    public void SetStatusMessage(string message) => SetStatus(message);

    // ------------------------------------------------------------------ restore / place

    /// <summary>
    /// Restore: re-loads a model from bytes and re-applies TRS + material overrides.
    /// Callers that already have a library asset pass its id so it is reused instead
    /// of being stored again.
    /// </summary>
    public async UniTask<bool> RestoreModelAsync(byte[] bytes, string ext, string name,
                                                   Vector3 pos, Quaternion rot, Vector3 scale,
                                                   List<MaterialOverride> overrides,
                                                   string existingAssetId = null)
    {
        // Called by duplication, placement and restore code. It records no undo, so each caller
        // decides whether the add is undoable.
        if (bytes == null || SceneController == null) return false;

        Transform parent = SceneController.ModelRoot;
        // The "zip" extension also sets the archive flag on the loader.
        bool zipHint = ext == "zip";
        ModelAssetLoader.ModelLoadResult result;
        using (var ms = new MemoryStream(bytes))
            result = await Loader.LoadFromStreamAsync(ms, name,
                zipHint ? "zip" : ext, zipHint, null,
                "RuntimeModel", parent);
        if (result == null || result.Wrapper == null) return false;

        GameObject go = result.Wrapper;
        // The transform is set before AddRuntimeModelPlaced, the placed variant, so the controller
        // sees the restored pose.
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.transform.localScale = scale;

        SceneController.AddRuntimeModelPlaced(go, result.HasBounds, result.Bounds);

        string idName = Path.GetFileNameWithoutExtension(name ?? "");
        if (string.IsNullOrEmpty(idName)) idName = name;
        ModelEntry entry = _document.Add(idName, go, result.HasBounds, result.Bounds);
        // SourceFileName is filled only when empty, using the name itself when it has a dot, else
        // name plus extension.
        if (string.IsNullOrEmpty(entry.SourceFileName))
            entry.SourceFileName = name != null && name.Contains(".") ? name : idName + "." + ext;

        // A given id is reused only while the library still holds it; otherwise the bytes are
        // stored as a new asset and autosaved.
        if (!string.IsNullOrEmpty(existingAssetId) && _document.Library.FindById(existingAssetId) != null)
        {
            entry.AssetId = existingAssetId;
        }
        else
        {
            var snap = new List<GameObject>();
            snap.Add(go);
            byte[] thumb = ThumbnailCapture.CaptureJpg(snap, 256, 80);
            entry.AssetId = _document.Library.AddModel(bytes, idName, thumb, ext);
            AutosaveStore.WriteLibAsset(entry.AssetId, bytes, thumb);
        }

        if (overrides != null && overrides.Count > 0)
        {
            entry.Overrides.Clear();
            // The given list replaces any existing overrides, with the items added as they are,
            // and all are then applied.
            entry.Overrides.AddRange(overrides);
            OverrideApplier.ApplyAll(entry);
        }
        return true;
    }

    /// <summary>Place a library asset into the scene as one undoable add (prefabs go through PlacePrefab).</summary>
    public void PlaceLibraryAsset(string assetId)
    {
        ProjectAsset probe = _document != null ? _document.Library.FindById(assetId) : null;
        // Prefab assets are routed to PlacePrefab; every other kind goes on to the model path.
        if (probe != null && probe.Kind == AssetKind.Prefab) { PlacePrefab(assetId); return; }
        PlaceLibraryAssetAsync(assetId).Forget();
    }

    private async UniTaskVoid PlaceLibraryAssetAsync(string assetId)
    {
        if (_busy || _document == null) return;
        ProjectAsset asset = _document.Library.FindById(assetId);
        // Anything other than a model asset with bytes, textures included, is ignored silently.
        if (asset == null || asset.Kind != AssetKind.Model || asset.Bytes == null) return;

        _busy = true;
        try
        {
            Vector3 pos = Vector3.zero; // gallery placements appear at the origin
            // The model count before the restore proves a new entry was appended before it is
            // taken from the end.
            int before = _document.Models.Count;
            bool ok = await RestoreModelAsync(asset.Bytes,
                string.IsNullOrEmpty(asset.SourceExt) ? "glb" : asset.SourceExt, asset.Name,
                pos, Quaternion.identity, Vector3.one, null, asset.Id);

            if (ok && _document.Models.Count > before)
            {
                ModelEntry entry = _document.Models[_document.Models.Count - 1];
                if (entry != null && entry.Root != null)
                    _undo.Record(new AddRemoveCommand(this, entry.Root, entry, entry.HasBounds, entry.Bounds, isAdd: true));
            }
            SetStatusMessage(ok ? ModelViewLocalization.Format("model_editor.project.placed_asset", "Placed '{0}'.", asset.Name) : ModelViewLocalization.Get("model_editor.project.place_failed", "Place failed."));
        }
        catch (Exception ex) { SetStatusMessage(ModelViewLocalization.Format("model_editor.project.place_error", "Place ERROR: {0}", ex.Message)); }
        finally { _busy = false; }
    }

    // ------------------------------------------------------------------ groups

    /// <summary>Group (ctrl/cmd +G): parents the selected objects under a new group at their average position.</summary>
    public void GroupSelection()
    {
        if (!_selection.HasSelection)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.hierarchy.group_nothing_selected", "Group: nothing selected."));
            return;
        }
        List<SceneObject> objs = SelectedObjects();
        // Selected GameObjects that are not document objects are filtered out.
        if (objs.Count == 0)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.hierarchy.group_nothing_groupable", "Group: nothing groupable selected."));
            return;
        }
        GroupObject group = GroupObjects(objs, null);
        if (group != null)
        {
            _selection.Select(group.Root);
            SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.grouped", "Grouped {0} object(s).", objs.Count));
        }
    }

    private GroupObject GroupObjects(List<SceneObject> objs, Transform explicitParent)
    {
        if (objs == null || objs.Count == 0) return null;

        // An explicit parent wins. Otherwise the objects' shared parent is used, or the model root
        // when their parents differ.
        Transform parent = explicitParent;
        if (parent == null)
        {
            // The shared parent when all objects agree, otherwise the model root.
            parent = objs[0].Root.transform.parent;
            for (int i = 1; i < objs.Count; i++)
            {
                if (objs[i].Root.transform.parent != parent)
                {
                    parent = SceneController != null ? SceneController.ModelRoot : null;
                    break;
                }
            }
        }

        // Example: roots at (0,0,0) and (2,0,4) put the group at (1,0,2).
        Vector3 center = Vector3.zero;
        for (int i = 0; i < objs.Count; i++) center += objs[i].Root.transform.position;
        center /= objs.Count;

        var groupGo = new GameObject("Group");
        // The group is parented without keeping world position and then moved to the centre in
        // world space.
        groupGo.transform.SetParent(parent, false);
        groupGo.transform.position = center;

        var moved = new List<Transform>();
        var oldParents = new List<Transform>();
        for (int i = 0; i < objs.Count; i++)
        {
            Transform t = objs[i].Root.transform;
            moved.Add(t);
            oldParents.Add(t.parent);
            // worldPositionStays keeps each object where it was on screen while it joins the
            // group.
            t.SetParent(groupGo.transform, true);
        }

        GroupObject group = _document.AddGroup(ModelViewLocalization.Get("model_editor.hierarchy.group_default_name", "Group"), groupGo);
        // The final argument marks the command as a grouping rather than an ungrouping.
        _undo.Record(new GroupCommand(_document, group, moved, oldParents, true));
        return group;
    }

    /// <summary>Hierarchy drag-drop onto an object: into a group, or a new group with the target.</summary>
    public void DragDropOnObject(List<SceneObject> dragged, SceneObject target)
    {
        if (dragged == null || dragged.Count == 0 || target == null || target.Root == null) return;
        if (dragged.Contains(target)) return;

        // Walks the target's ancestors. Dropping a group onto something inside it would make the
        // group its own ancestor, so it is refused.
        for (Transform p = target.Root.transform.parent; p != null; p = p.parent)
        {
            for (int i = 0; i < dragged.Count; i++)
            {
                if (dragged[i].Root != null && dragged[i].Root.transform == p)
                {
                    SetStatus(ModelViewLocalization.Get("model_editor.hierarchy.drop_into_own_contents", "Can't drop a group into its own contents."));
                    return;
                }
            }
        }

        if (target is GroupObject group)
        {
            var moved = new List<Transform>();
            var oldParents = new List<Transform>();
            for (int i = 0; i < dragged.Count; i++)
            {
                Transform t = dragged[i].Root != null ? dragged[i].Root.transform : null;
                // Objects already directly in the group are skipped and are not part of the undo
                // step.
                if (t == null || t.parent == group.Root.transform) continue;
                moved.Add(t);
                oldParents.Add(t.parent);
                t.SetParent(group.Root.transform, true);
            }
            if (moved.Count == 0)
            {
                SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.already_inside", "Already inside '{0}'.", group.DisplayName));
                return;
            }
            _document.NotifyHierarchyChanged();
            _undo.Record(new ReparentCommand(_document, moved, oldParents, group.Root.transform));
            SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.moved_into_group", "Moved {0} object(s) into '{1}'.", moved.Count, group.DisplayName));
            return;
        }

        // A non-group target forms a new group with the dragged objects, under the target's
        // current parent.
        var objs = new List<SceneObject>(dragged);
        objs.Add(target);
        GroupObject created = GroupObjects(objs, target.Root.transform.parent);
        if (created == null) return;
        _selection.Select(created.Root);
        SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.grouped_count", "Grouped {0} object(s).", objs.Count));
    }

    /// <summary>Hierarchy drag-drop to the top level: takes the dragged objects out of their groups.</summary>
    public void DragDropToTopLevel(List<SceneObject> dragged)
    {
        if (dragged == null || dragged.Count == 0) return;
        Transform root = SceneController != null ? SceneController.ModelRoot : null;
        var moved = new List<Transform>();
        var oldParents = new List<Transform>();
        for (int i = 0; i < dragged.Count; i++)
        {
            Transform t = dragged[i].Root != null ? dragged[i].Root.transform : null;
            // Only objects the document reports as inside a group move. They go to the model root,
            // or the scene root when there is no controller.
            if (t == null || _document.ParentGroupOf(dragged[i]) == null) continue;
            moved.Add(t);
            oldParents.Add(t.parent);
            t.SetParent(root, true);
        }
        if (moved.Count == 0) return;
        _document.NotifyHierarchyChanged();
        _undo.Record(new ReparentCommand(_document, moved, oldParents, root));
        SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.moved_to_top_level", "Moved {0} object(s) to top level.", moved.Count));
    }

    /// <summary>Ungroup (ctrl/cmd +shift +G): moves each selected group's children to its parent and hides the group.</summary>
    public void UngroupSelection()
    {
        List<SceneObject> objs = SelectedObjects();
        int ungrouped = 0;
        var released = new List<GameObject>();
        for (int i = 0; i < objs.Count; i++)
        {
            if (!(objs[i] is GroupObject group) || group.Root == null) continue;
            var moved = new List<Transform>();
            var oldParents = new List<Transform>();
            Transform newParent = group.Root.transform.parent;
            // Walks backwards because each SetParent removes the child from the group and shifts
            // the later indices.
            for (int c = group.Root.transform.childCount - 1; c >= 0; c--)
            {
                Transform child = group.Root.transform.GetChild(c);
                moved.Add(child);
                oldParents.Add(group.Root.transform);
                child.SetParent(newParent, true);
                released.Add(child.gameObject);
            }
            // The group leaves the document and is deactivated rather than destroyed; GroupCommand
            // receives it for undo.
            _document.RemoveObject(group);
            group.Root.SetActive(false);
            _undo.Record(new GroupCommand(_document, group, moved, oldParents, false));
            ungrouped++;
        }
        if (ungrouped == 0)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.hierarchy.ungroup_select_group", "Ungroup: select a group."));
            return;
        }
        // The released children become the selection so they can be edited right away.
        if (released.Count > 0) _selection.SetMany(released);
        SetStatus(ModelViewLocalization.Format("model_editor.hierarchy.ungrouped", "Ungrouped {0} group(s).", ungrouped));
    }

    /// <summary>Every scene object below a group, depth-first.</summary>
    public List<SceneObject> CollectGroupSubtree(GroupObject group)
    {
        // Depth-first and pre-order. Transforms that are not document objects are still descended
        // into, so objects nested under plain children are found.
        var list = new List<SceneObject>();
        void Collect(Transform t)
        {
            foreach (Transform child in t)
            {
                SceneObject obj = _document.FindObject(child.gameObject);
                if (obj != null) list.Add(obj);
                Collect(child);
            }
        }
        if (group == null || group.Root == null) return list;
        Collect(group.Root.transform);
        return list;
    }

    // ------------------------------------------------------------------ import health report

    private readonly List<ModelHealthReport.Result> _pendingHealth = new List<ModelHealthReport.Result>();

    /// <summary>After an import: one console line per warning model, and a dismissible panel
    /// summary when any exist. Healthy imports stay silent.</summary>
    private void ShowHealthReportIfNeeded()
    {
        // Healthy imports return here and clear the pending list without logging anything.
        int problemModels = 0;
        for (int i = 0; i < _pendingHealth.Count; i++)
            if (_pendingHealth[i].Warnings > 0) problemModels++;
        if (problemModels == 0) { _pendingHealth.Clear(); return; }

        for (int i = 0; i < _pendingHealth.Count; i++)
            if (_pendingHealth[i].Warnings > 0) Debug.LogWarning("[ModelHealth] " + _pendingHealth[i].Text);

        // Without the full shell: console logging only, no modal.
        if (!EditorMode.Has(EditorCapsExt.FullShell)) { _pendingHealth.Clear(); return; }

        var sb = new System.Text.StringBuilder();
        sb.Append(ModelViewLocalization.Format("model_editor.dialog.import_report_header", "Import report — {0} model(s) with warnings:", problemModels)).Append('\n');
        int shown = 0;
        // The dialog lists at most 4 warning models. Example: 6 problem models show 4 plus "…and 2
        // more".
        for (int i = 0; i < _pendingHealth.Count && shown < 4; i++)
        {
            if (_pendingHealth[i].Warnings == 0) continue;
            sb.Append('\n').Append(_pendingHealth[i].Text).Append('\n');
            shown++;
        }

        if (problemModels > shown) sb.Append('\n').Append(ModelViewLocalization.Format("model_editor.dialog.import_report_more", "…and {0} more (see console).", problemModels - shown));
        _pendingHealth.Clear();
        ConfirmDialog.ShowInfo(sb.ToString());
    }

    // ------------------------------------------------------------------ selection / arrange helpers

    private List<SceneObject> SelectedObjects()
    {
        // Maps selected GameObjects to document objects, keeping the selection order and dropping
        // duplicates and unknowns.
        var list = new List<SceneObject>();
        IReadOnlyList<GameObject> sel = _selection.Selected;
        for (int i = 0; i < sel.Count; i++)
        {
            SceneObject obj = _document.FindObject(sel[i]);
            if (obj != null && !list.Contains(obj)) list.Add(obj);
        }
        return list;
    }

    private static List<GameObject> RootsOf(List<SceneObject> objs)
    {
        var list = new List<GameObject>();
        for (int i = 0; i < objs.Count; i++)
            if (objs[i] != null && objs[i].Root != null) list.Add(objs[i].Root);
        return list;
    }

    private static void DestroyOwnedMaterials(ModelEntry entry)
    {
        // Both the owned materials and the stored pristine materials are destroyed, and both
        // collections are emptied.
        foreach (Material m in entry.OwnedMaterials)
            if (m != null) Destroy(m);
        entry.OwnedMaterials.Clear();
        foreach (KeyValuePair<Material, Material> kv in entry.PristineByOwned)
            if (kv.Value != null) Destroy(kv.Value);
        entry.PristineByOwned.Clear();
    }

    /// <summary>
    /// Unloading unused assets comes first, and a managed collection follows.
    /// </summary>
    private static void FreeUnusedMemory()
    {
        // Destroying sub-objects is lazy; this frees leaked CPU copies + GPU buffers.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    // ------------------------------------------------------------------ undo support

    /// <summary>
    /// Detaches an entry from the document (undo state) while keeping the model alive under
    /// SceneController. Materials stay owned — the asset may be undone back in.
    /// </summary>
    public void SoftDetach(GameObject model, ModelEntry entry)
    {
        // The materials stay owned, so ReAttach can restore the entry exactly.
        _selection.Remove(model);
        if (entry != null) _document.RemoveEntry(entry);
        if (SceneController != null) SceneController.DetachRuntimeModel(model);
    }

    /// <summary>Re-attaches a soft-deleted entry: SceneController + document + hidden state.</summary>
    public void ReAttach(GameObject model, ModelEntry entry, bool hasBounds, Bounds bounds)
    {
        if (SceneController != null) SceneController.ReattachRuntimeModel(model);
        if (entry != null)
        {
            _document.AddEntry(entry);
            // A hidden entry is deactivated again when it returns.
            if (entry.Hidden && model != null) model.SetActive(false);
        }
    }

    /// <summary>Discards soft-deleted state for good (e.g. clearing the undo history): frees owned materials.</summary>
    public void DiscardDetachedModel(GameObject model, ModelEntry entry)
    {
        // Final disposal for an entry no undo can restore: its materials and then its root are
        // destroyed.
        if (entry != null) DestroyOwnedMaterials(entry);
        if (model != null) Destroy(model);
    }

    private static string GetExtension(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;
        // Text after the last dot, trimmed and lowercased: "Car.FBX " gives "fbx", and a name
        // without a dot gives an empty string.
        int dot = name.LastIndexOf('.');
        return dot < 0 ? string.Empty : name.Substring(dot + 1).Trim().ToLowerInvariant();
    }

    private static byte[] ReadAllBytes(Stream stream)
    {
        if (stream == null) return null;
        // MemoryStream.ToArray returns the whole buffer whatever the position; other streams are
        // copied from their current position.
        if (stream is MemoryStream ms) return ms.ToArray();
        using (var copy = new MemoryStream())
        {
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
