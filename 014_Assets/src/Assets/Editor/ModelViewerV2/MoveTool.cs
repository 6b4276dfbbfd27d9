/*
 * Translates the gizmo's targets by dragging one of three kinds of handle. The center handle moves
 * in a plane through the start pivot, found with CameraPlanePoint. A plane knob moves in the world
 * plane whose normal is the excluded axis. An axis arrow moves along that world axis. TryBeginDrag
 * records the grab offset, and each UpdateDrag adds the offset from it to every target's start
 * position, optionally snapped.
 */
using UnityEngine;

/// <summary>
/// Move: world-axis arrows X/Y/Z plus three plane knobs, anchored at the pivot.
/// <para/>
/// Multi-selection: the whole selection translates together.
/// </summary>
public class MoveTool : TransformGizmo
{
    private GizmoAxis _axis;
    private Vector3 _axisDir;
    private float _grabParam;
    /// <summary>
    /// The point under the cursor at press time. Later deltas are measured from it, so the
    /// selection does not jump to the cursor.
    /// </summary>
    private Vector3 _grabPoint;
    private Plane _dragPlane; // drag plane per press: the excluded axis's normal, through the pivot

    public override EditorTool Tool => EditorTool.Move;

    public override bool TryBeginDrag(Ray ray)
    {
        if (_targets == null || _targets.Count == 0)
            return false;

        GizmoHandle handle = PickHandle(ray);
        if (handle == null)
            return false;

        // Runs before _startPivot is read below, and before _startPositions is read in UpdateDrag.
        RecordStart();
        _axis = handle.Axis;
        _dragAxis = _axis;

        if (_axis == GizmoAxis.Center)
        {
            Vector3 screenPoint;
            CameraPlanePoint(ray, _startPivot, out screenPoint);
            _grabPoint = screenPoint;
        }
        else if (IsPlaneAxis(_axis))
        {
            _dragPlane = new Plane(AxisWorld(ExcludedAxis(_axis)).normalized, _startPivot);
            // If the press ray misses the plane, the start pivot becomes the grab point.
            _grabPoint = _dragPlane.Raycast(ray, out float dist) ? ray.GetPoint(dist) : _startPivot;
        }
        else
        {
            _axisDir = AxisWorld(_axis).normalized;
            // Later parameters are taken relative to this one, for the same reason as _grabPoint.
            _grabParam = ClosestParamOnAxis(ray, _startPivot, _axisDir);
        }

        _dragging = true;
        return true;
    }

    public override void UpdateDrag(Ray ray)
    {
        if (!_dragging)
            return;

        Vector3 delta;

        if (_axis == GizmoAxis.Center)
        {
            Vector3 point;
            // A ray that misses the plane leaves the targets where the last successful update put
            // them.
            if (!CameraPlanePoint(ray, _startPivot, out point))
                return;
            delta = point - _grabPoint;
        }
        else if (IsPlaneAxis(_axis))
        {
            if (!_dragPlane.Raycast(ray, out float dist))
                return;
            delta = ray.GetPoint(dist) - _grabPoint;

            if (_snap)
            {
                // Snap in the grabbed plane: each in-plane component to whole world units.
                PlaneAxes(_axis, out GizmoAxis a, out GizmoAxis b);
                Vector3 dirA = AxisWorld(a);
                Vector3 dirB = AxisWorld(b);
                // Rounds the offset, not the final position. Example: an object at x = 0.3 dragged
                // 2.6 along X lands at 3.3.
                delta = dirA * Mathf.Round(Vector3.Dot(delta, dirA))
                    + dirB * Mathf.Round(Vector3.Dot(delta, dirB));
            }
        }
        else
        {
            float param = ClosestParamOnAxis(ray, _startPivot, _axisDir) - _grabParam;

            // For example, 2.6 becomes 3 and -0.4 becomes 0, so a small drag leaves the selection
            // in place.
            if (_snap)
                param = Mathf.Round(param);

            delta = _axisDir * param;
        }

        for (int i = 0; i < _targets.Count; i++)
        {
            // Targets without a recorded start position are skipped; every other target gets the
            // same delta.
            if (_targets[i] == null || i >= _startPositions.Count)
                continue;

            _targets[i].position = _startPositions[i] + delta;
        }
    }
}
