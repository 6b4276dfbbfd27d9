using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base class for editor gizmos — the world-space 3D widgets that let the user manipulate a
/// selection (move, orient, resize). One concrete subclass per tool.
///
/// <para>
/// The gizmo re-poses itself every frame in <see cref="LateUpdate"/> — at the world pivot, scaled
/// to a constant apparent screen size. The drag maths use the targets' recorded start transforms
/// rather than reading them back mid-drag.
/// </para>
///
/// <para>
/// Handles are hit-tested by a physics ray (<see cref="PickHandle"/>); the handle under the mouse
/// (<see cref="HoverAxis"/>) is highlighted.
/// </para>
/// </summary>
public abstract class TransformGizmo : MonoBehaviour
{
    /// <summary>Which tool this gizmo implements (<see cref="EditorTool.Move"/>, ...).</summary>
    public abstract EditorTool Tool { get; }

    /// <summary>
    /// The gizmo's visual rig (axes + handles). <see cref="SetVisible"/> activates or deactivates it.
    /// </summary>
    [SerializeField] protected GameObject _visual;

    /// <summary>
    /// The gizmo's size relative to its distance from the camera — so it stays usable when
    /// zoomed in or far out.
    /// </summary>
    [SerializeField] protected float _screenSize = 0.15f;

    /// <summary>
    /// The scale the gizmo is drawn at this frame — recomputed every <see cref="LateUpdate"/> as
    /// <c>max(0.0001, distance(camera, pivot) × screen size)</c>.
    /// </summary>
    public float CurrentScreenScale { get; private set; } = 1f;

    // The viewer's camera (cached on first use), or null if there is none (then no scaling /
    // hit-testing happens).
    protected Camera _cam;
    protected IReadOnlyList<Transform> _targets;    // frozen selection (not re-read mid-drag)
    protected Vector3 _pivot;                       // frozen world pivot of the selection
    protected bool _local, _snap, _dragging;
    protected Vector3 _startPivot;
    protected readonly List<Vector3> _startPositions = new List<Vector3>();
    protected readonly List<Quaternion> _startRotations = new List<Quaternion>();
    protected readonly List<Vector3> _startScales = new List<Vector3>();
    protected GizmoAxis? _dragAxis;

    /// <summary>True while a drag is in progress.</summary>
    public bool IsDragging => _dragging;

    /// <summary>
    /// Unity's null check also catches a destroyed camera, which is then re-resolved: Camera.main
    /// first, then any camera in the scene.
    /// </summary>
    protected Camera Cam => _cam != null ? _cam : (_cam = Camera.main != null ? Camera.main : FindFirstObjectByType<Camera>());

    /// <summary>True when gizmo axes follow the target's rotation (local space) — a single target and the Local toggle.</summary>
    protected bool UseLocalAxes => _local && _targets != null && _targets.Count == 1 && _targets[0] != null;

    /// <summary>Binds this gizmo to the selection.</summary>
    public void Configure(IReadOnlyList<Transform> targets, Vector3 pivot, bool local, bool snap)
    {
        _targets = targets;
        _pivot = pivot;
        _local = local;
        _snap = snap;
    }

    private bool _visible;

    /// <summary>
    /// Shows or hides the gizmo's visual rig (and with it the handle colliders).
    /// </summary>
    public virtual void SetVisible(bool visible)
    {
        _visible = visible;
        if (_visual != null && _visual.activeSelf != visible) _visual.SetActive(visible);
    }

    // Posing — every frame, so the gizmo tracks orbiting and the target's movement.
    protected virtual void LateUpdate()
    {
        // Hidden, unbound or empty: the gizmo keeps its last pose and highlight.
        if (!_visible || _targets == null || _targets.Count == 0) return;
        var cam = Cam;
        if (cam == null) return;
        transform.position = _pivot;
        // World axes unless exactly one live target and Local is on. A multi-selection always uses
        // world axes.
        transform.rotation = UseLocalAxes ? _targets[0].rotation : Quaternion.identity;
        float distance = Vector3.Distance(cam.transform.position, _pivot);
        // Example: camera 10 units away with screen size 0.15 gives scale 1.5. The floor keeps the
        // scale non-zero when the camera sits on the pivot.
        float scale = Mathf.Max(0.0001f, distance * _screenSize);
        CurrentScreenScale = scale;
        transform.localScale = new Vector3(scale, scale, scale);
        UpdateHighlight();
    }

    // ---- hover / start-state recording ----

    /// <summary>The handle axis the mouse ray is hovering, for hover-highlighting (null if none).</summary>
    protected virtual GizmoAxis? HoverAxis(Ray ray)
    {
        var handle = PickHandle(ray);
        return handle != null ? handle.Axis : (GizmoAxis?)null;
    }

    // Hover highlight: light up the axis under the mouse cursor. While dragging, the dragged axis
    // stays lit; otherwise the hover is only re-evaluated when the mouse has moved.
    private Vector2 _lastHoverMouse = new Vector2(float.NaN, float.NaN);
    private GizmoHandle[] _handles;
    private GizmoAxis? _shownAxis;

    private void UpdateHighlight()
    {
        // Handles are collected once, inactive ones included. Handles added to the rig later are
        // never highlighted.
        if (_handles == null) _handles = _visual != null ? _visual.GetComponentsInChildren<GizmoHandle>(true) : GetComponentsInChildren<GizmoHandle>(true);
        GizmoAxis? show;
        if (_dragging)
        {
            show = _dragAxis;            // the axis being dragged stays lit, regardless of the mouse
        }
        else
        {
            // Hover depends only on the mouse position, so with the mouse unmoved skip the
            // raycast and the handle walk.
            Vector2 m = Input.mousePosition;
            // The NaN start value compares unequal to any mouse position, so the first frame
            // always evaluates hover.
            if (m == _lastHoverMouse) return;
            _lastHoverMouse = m;
            var cam = Cam;
            // A pointer over UI counts as no hover, so handles behind panels don't light up.
            show = cam != null && !PointerOverUi() ? HoverAxis(cam.ScreenPointToRay(m)) : (GizmoAxis?)null;
        }
        // Highlights are only touched when the shown axis changes, not every frame.
        if (show == _shownAxis) return;
        _shownAxis = show;
        for (int i = 0; i < _handles.Length; i++)
            if (_handles[i] != null) _handles[i].SetHighlighted(show.HasValue && _handles[i].Axis == show.Value);
    }

    private static bool PointerOverUi()
    {
        var es = EventSystem.current;
        return es != null && es.IsPointerOverGameObject();
    }

    protected static bool IsPlaneAxis(GizmoAxis a) => a == GizmoAxis.XY || a == GizmoAxis.YZ || a == GizmoAxis.XZ;

    // Excluded component: YZ excludes X, XY excludes Z, XZ excludes Y.
    protected static GizmoAxis ExcludedAxis(GizmoAxis a) => a switch
    {
        GizmoAxis.YZ => GizmoAxis.X,
        GizmoAxis.XY => GizmoAxis.Z,
        _ => GizmoAxis.Y,
    };

    /// <summary>
    /// Any axis other than XY or YZ, including single axes, falls through to the XZ pair.
    /// </summary>
    protected static void PlaneAxes(GizmoAxis a, out GizmoAxis u, out GizmoAxis v)
    {
        if (a == GizmoAxis.XY) { u = GizmoAxis.X; v = GizmoAxis.Y; }
        else if (a == GizmoAxis.YZ) { u = GizmoAxis.Y; v = GizmoAxis.Z; }
        else { u = GizmoAxis.X; v = GizmoAxis.Z; }
    }

    /// <summary>
    /// One entry is added per target, null ones included (with identity placeholders), so indices
    /// stay aligned with _targets. BuildUndoCommand relies on the counts matching.
    /// </summary>
    protected void RecordStart()
    {
        // Cleared, not reallocated.
        _startPositions.Clear();
        _startRotations.Clear();
        _startScales.Clear();
        if (_targets != null)
            for (int i = 0; i < _targets.Count; i++)
            {
                var t = _targets[i];
                _startPositions.Add(t != null ? t.position : Vector3.zero);
                _startRotations.Add(t != null ? t.rotation : Quaternion.identity);
                _startScales.Add(t != null ? t.localScale : Vector3.one);
            }
        _startPivot = _pivot;
    }

    // ---- handle hit-testing ----

    protected GizmoHandle PickHandle(Ray ray)
    {
        // RaycastAll returns hits in no guaranteed order, hence the manual nearest-distance
        // search.
        var hits = Physics.RaycastAll(ray);
        GizmoHandle best = null;
        float bestT = float.MaxValue;
        for (int i = 0; i < hits.Length; i++)
        {
            // Only handles inside this gizmo's own hierarchy count; the nearest one wins.
            var handle = hits[i].collider != null ? hits[i].collider.GetComponentInParent<GizmoHandle>() : null;
            // IsChildOf is also true for the gizmo's own transform, so a handle on the root counts
            // too.
            if (handle != null && handle.transform.IsChildOf(transform) && hits[i].distance < bestT)
            {
                best = handle;
                bestT = hits[i].distance;
            }
        }
        return best;
    }

    protected bool CameraPlanePoint(Ray ray, Vector3 center, out Vector3 point)
    {
        var cam = Cam;
        // The plane faces the camera and passes through center. Without a camera a horizontal
        // plane is used instead.
        var plane = new Plane(cam != null ? -cam.transform.forward : Vector3.up, center);
        if (plane.Raycast(ray, out float t))
        {
            point = ray.GetPoint(t);
            return true;
        }
        // A ray parallel to the plane, or pointing away from it, yields center and false.
        point = center;
        return false;
    }

    /// <summary>
    /// Plane axes and anything else map to the zero vector.
    /// </summary>
    protected static Vector3 AxisVector(GizmoAxis axis) => axis switch
    {
        GizmoAxis.X => Vector3.right,
        GizmoAxis.Y => Vector3.up,
        GizmoAxis.Z => Vector3.forward,
        _ => Vector3.zero,
    };

    protected Vector3 AxisWorld(GizmoAxis axis)
    {
        var v = AxisVector(axis);
        return UseLocalAxes ? _targets[0].rotation * v : v;
    }

    /// <summary>Closest-point parameter along an infinite line for a ray (the standard line-line closest approach).</summary>
    protected static float ClosestParamOnAxis(Ray ray, Vector3 lineOrigin, Vector3 lineDir)
    {
        var a = lineDir.normalized;
        var b = ray.direction.normalized;
        var w0 = lineOrigin - ray.origin;
        float aDotB = Vector3.Dot(a, b);
        float denom = 1f - aDotB * aDotB;
        // A near-parallel ray returns 0, i.e. the line origin, instead of dividing by almost zero.
        if (Mathf.Abs(denom) < 1e-6f) return 0f;           // ray parallel to the line
        float aDotW = Vector3.Dot(a, w0);
        float bDotW = Vector3.Dot(b, w0);
        // The parameter is measured along the normalised direction, so it is a world distance
        // whatever lineDir's length.
        return (aDotB * bDotW - aDotW) / denom;
    }

    // Concrete gestures implement these: each gizmo drives its own handle(s).
    public abstract bool TryBeginDrag(Ray ray);
    public abstract void UpdateDrag(Ray ray);

    public virtual void EndDrag()
    {
        _dragging = false;
        _dragAxis = null;
    }

    /// <summary>
    /// Builds the one undo command for this gesture — per-target before/after position, rotation
    /// and scale. Returns null if there are no targets, the start state doesn't match them, or
    /// nothing actually changed.
    /// </summary>
    public IEditorCommand BuildUndoCommand()
    {
        // A drag that never called RecordStart, or a selection that changed size since, produces
        // no command.
        if (_targets == null || _targets.Count == 0 || _startPositions.Count != _targets.Count) return null;
        var targets = new Transform[_targets.Count];
        var positions = new Vector3[targets.Length];
        var rotations = new Quaternion[targets.Length];
        var scales = new Vector3[targets.Length];
        bool changed = false;
        for (int i = 0; i < _targets.Count; i++)
        {
            targets[i] = _targets[i];
            positions[i] = _startPositions[i];
            rotations[i] = _startRotations[i];
            scales[i] = _startScales[i];
            var t = _targets[i];
            // Unity's == and != on Vector3 and Quaternion are approximate, so sub-epsilon jitter
            // counts as unchanged.
            if (t != null && (t.position != positions[i] || t.rotation != rotations[i] || t.localScale != scales[i])) changed = true;
        }
        // The command reads the "after" values from the live transforms, so build it right after
        // the drag, before anything else moves the targets.
        return changed ? new TransformCommand(targets, positions, rotations, scales) : null;
    }
}
