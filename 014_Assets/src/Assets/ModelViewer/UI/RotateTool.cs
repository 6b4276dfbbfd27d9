using UnityEngine;

/// <summary>Rotate tool: drag a ring. Angle is the signed swing about the ring's axis from the
/// grab point (works from any view); snapping rounds it to 15 degree steps.</summary>
public class RotateTool : TransformGizmo
{
    [SerializeField] private float _ringRadius = 1f;
    [SerializeField] private float _pickTolerance = 0.20f;

    private Vector3 _rotAxis;   // the ring's axis (world)
    private Vector3 _grabDir;
    private Plane _plane;

    public override EditorTool Tool => EditorTool.Rotate;

    protected override GizmoAxis? HoverAxis(Ray ray) => PickRing(ray, out GizmoAxis axis, out _, out _) ? axis : (GizmoAxis?)null;

    public override bool TryBeginDrag(Ray ray)
    {
        if (_targets == null || _targets.Count == 0) return false;
        if (!PickRing(ray, out GizmoAxis axis, out Vector3 axisDir, out Vector3 hit)) return false;

        RecordStart();
        _rotAxis = axisDir;
        _dragAxis = axis;
        _plane = new Plane(_rotAxis, _startPivot);
        // The grab direction comes from the ring hit and the start pivot, so the reference stays
        // fixed for the whole drag.
        _grabDir = (hit - _startPivot).normalized;
        _dragging = true;
        return true;
    }

    public override void UpdateDrag(Ray ray)
    {
        // If the ray misses the ring plane, the targets stay where the last update put them.
        if (!_dragging || !_plane.Raycast(ray, out float enter)) return;
        Vector3 curDir = (ray.GetPoint(enter) - _startPivot).normalized;
        // Signed angle from the grab direction to the cursor direction about the axis = the swing from where
        // you grabbed, independent of the view and without a 360 wrap-around.
        float angle = Vector3.SignedAngle(_grabDir, curDir, _rotAxis);
        // Snapping rounds to the nearest step, e.g. 22 degrees becomes 15 and 23 becomes 30.
        if (_snap) angle = Mathf.Round(angle / 15f) * 15f;
        // Rotate with the drag about the ring's own axis.
        Quaternion q = Quaternion.AngleAxis(angle, _rotAxis);

        for (int i = 0; i < _targets.Count; i++)
        {
            Transform t = _targets[i];
            // Destroyed targets and targets without a recorded start are skipped.
            if (!t || i >= _startPositions.Count) continue;
            // Positions and rotations are rebuilt from the start values every frame, so no error
            // builds up; positions orbit the start pivot.
            t.position = _startPivot + q * (_startPositions[i] - _startPivot);
            t.rotation = q * _startRotations[i];
        }
    }

    /// <summary>Nearest ring (and the ray point on it) under the ray over the three rings.</summary>
    private bool PickRing(Ray ray, out GizmoAxis axis, out Vector3 axisDir, out Vector3 hit)
    {
        axis = GizmoAxis.X; axisDir = Vector3.zero; hit = Vector3.zero;
        float r = _ringRadius * CurrentScreenScale;
        // The threshold starts at the tolerance fraction of the scaled radius, e.g. radius 1 at
        // scale 2 gives 0.4. The floor keeps it positive when the scale is zero.
        float bestDist = Mathf.Max(0.0001f, r * _pickTolerance);  // compared in world-distance units
        bool found = false;

        for (int a = 0; a < 3; a++)
        {
            Vector3 n = AxisWorld((GizmoAxis)a).normalized;
            var plane = new Plane(n, _pivot);
            // Skips a ring whose plane the ray misses or runs parallel to.
            if (!plane.Raycast(ray, out float enter)) continue;
            Vector3 p = ray.GetPoint(enter);
            float distToRing = Mathf.Abs(Vector3.Distance(p, _pivot) - r);
            // Each closer hit lowers bestDist, so the ring nearest the cursor wins.
            if (distToRing >= bestDist) continue;

            bestDist = distToRing;
            axis = (GizmoAxis)a; axisDir = n; hit = p; found = true;
        }
        return found;
    }
}
