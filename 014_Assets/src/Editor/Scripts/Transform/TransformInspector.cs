using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Editor component: the numeric side of the transform tool — exposes the common position,
/// rotation and (local) scale of the selection as nullable per-axis read/write values for the
/// inspector panel (<c>TransformPanel</c>): a value is returned only when the selected objects
/// agree, null otherwise, and writing sets every selected object on that axis. Each write is
/// recorded as one undoable command.
/// </summary>
public class TransformInspector : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;

    private SelectionService _selection;

    private readonly List<Transform> _targets = new List<Transform>();

    public bool HasSelection => _selection != null && _selection.HasSelection;

    private void OnEnable()
    {
        // A serialized reference wins; otherwise the service is looked up on each enable. The
        // selection is fetched only here.
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_editor != null) _selection = _editor.Selection;
    }

    // ---- common values ----

    public float? PosX() => Common(t => t.position.x);
    public float? PosY() => Common(t => t.position.y);
    public float? PosZ() => Common(t => t.position.z);
    /// <summary>
    /// eulerAngles is derived from the rotation and lies in [0, 360). An agreement check between 0
    /// and 359.9999 therefore reports mixed.
    /// </summary>
    public float? RotX() => Common(t => t.eulerAngles.x);
    public float? RotY() => Common(t => t.eulerAngles.y);
    public float? RotZ() => Common(t => t.eulerAngles.z);
    public float? ScaleX() => Common(t => t.localScale.x);
    public float? ScaleY() => Common(t => t.localScale.y);
    public float? ScaleZ() => Common(t => t.localScale.z);

    // ---- setters ----

    public void SetPosX(float v) => ApplyAxis(t => { var p = t.position; p.x = v; t.position = p; });
    public void SetPosY(float v) => ApplyAxis(t => { var p = t.position; p.y = v; t.position = p; });
    public void SetPosZ(float v) => ApplyAxis(t => { var p = t.position; p.z = v; t.position = p; });
    /// <summary>
    /// Writing one component re-applies all three read-back angles, so the other two can come back
    /// as equivalent but different numbers.
    /// </summary>
    public void SetRotX(float v) => ApplyAxis(t => { var e = t.eulerAngles; e.x = v; t.eulerAngles = e; });
    public void SetRotY(float v) => ApplyAxis(t => { var e = t.eulerAngles; e.y = v; t.eulerAngles = e; });
    public void SetRotZ(float v) => ApplyAxis(t => { var e = t.eulerAngles; e.z = v; t.eulerAngles = e; });
    public void SetScaleX(float v) => SetScaleAxis(0, v);
    public void SetScaleY(float v) => SetScaleAxis(1, v);
    public void SetScaleZ(float v) => SetScaleAxis(2, v);

    /// <summary>
    /// When on, a scale edit on one axis scales every axis by the same factor (value ÷ the
    /// previous axis value), preserving the object's proportions. Off = per-axis independent.
    /// </summary>
    public bool UniformScale { get; set; }

    private void SetScaleAxis(int axis, float v) => ApplyAxis(t =>
    {
        var s = t.localScale;
        // Example: scale (2, 4, 1) with X set to 6 gives factor 3 and (6, 12, 3). An axis at about
        // zero falls back to a plain per-axis set.
        if (UniformScale && Mathf.Abs(s[axis]) > 1e-6f) s *= v / s[axis];
        else s[axis] = v;
        t.localScale = s;
    });

    // ---- plumbing ----

    private List<Transform> Targets()
    {
        // The same list is reused on every call. Callers must not keep it across calls.
        _targets.Clear();
        if (_selection != null)
        {
            var sel = _selection.Selected;
            for (int i = 0; i < sel.Count; i++) if (sel[i] != null) _targets.Add(sel[i].transform);
        }
        return _targets;
    }

    private float? Common(System.Func<Transform, float> get)
    {
        var ts = Targets();
        if (ts.Count == 0) return null;
        float v = get(ts[0]);
        for (int i = 1; i < ts.Count; i++)
            if (Mathf.Abs(get(ts[i]) - v) > 0.0001f) return null;
        return v;
    }

    private void ApplyAxis(System.Action<Transform> apply)
    {
        var ts = Targets();
        if (ts.Count == 0) return;
        // Copied because the shared list is rebuilt on the next Targets() call.
        var targets = ts.ToArray();
        var positions = new Vector3[targets.Length];
        var rotations = new Quaternion[targets.Length];
        var scales = new Vector3[targets.Length];
        // The before state must be captured before apply runs, because TransformCommand reads
        // "after" from the live transforms.
        for (int i = 0; i < targets.Length; i++)
        {
            positions[i] = targets[i].position;
            rotations[i] = targets[i].rotation;
            scales[i] = targets[i].localScale;
        }
        for (int i = 0; i < targets.Length; i++) apply(targets[i]);
        // Without an undo stack the edit is still applied, just not recorded.
        if (_editor != null && _editor.Undo != null)
            _editor.Undo.Record(new TransformCommand(targets, positions, rotations, scales));
    }
}
