/*
 * Scales the selected targets while the user drags a gizmo handle. TryBeginDrag picks a handle,
 * records the starting state and stores a reference distance for that kind of handle. UpdateDrag
 * divides the current distance or axis parameter by that reference to get a factor. The factor is
 * clamped to at least 0.01, rounded to tenths when snapping, and applied to each target's starting
 * scale. The center handle also moves each target's position relative to the pivot, while plane
 * and axis handles change only localScale.
 */
using System;
using UnityEngine;

/// <summary>
/// Scale tool — axis handles scale the target along one axis, plane handles
/// scale two axes, and the center cube scales all three. <c>Uniform scale</c>
/// (Inspector toolbar) forces every handle to scale all three axes.
/// </summary>
public class ScaleTool : TransformGizmo
{
    /// <summary>
    /// Looked up lazily by Uniform and cached once it is found.
    /// </summary>
    private TransformInspector _inspector;
    private GizmoAxis _axis;
    private Vector3 _axisDir;
    private float _grabParam;
    /// <summary>
    /// Distance at grab time, clamped to 1e-4 so the divisions in UpdateDrag never divide by zero.
    /// The factor is 1 while the pointer stays where it grabbed.
    /// </summary>
    private float _refDist;
    /// <summary>
    /// Plane through the pivot whose normal is the axis the plane handle leaves out. Every
    /// UpdateDrag of a plane drag reuses it.
    /// </summary>
    private Plane _dragPlane;

    public override EditorTool Tool => EditorTool.Scale;

    private bool Uniform
    {
        get
        {
            if (_inspector == null)
                _inspector = EditorServices.Get<TransformInspector>();
            // The inspector setting is read on each call, so toggling it mid-drag takes effect on
            // the next update.
            return _inspector != null && _inspector.UniformScale;
        }
    }

    public override bool TryBeginDrag(Ray ray)
    {
        if (_targets == null || _targets.Count == 0)
            return false;
        var handle = PickHandle(ray);
        if (handle == null)
            return false;

        // The start state must be recorded first, because the reference distances below are
        // measured from _startPivot.
        RecordStart();
        _axis = handle.Axis;
        _dragAxis = _axis;
        if (_axis == GizmoAxis.Center)
        {
            CameraPlanePoint(ray, _startPivot, out Vector3 hit);
            _refDist = Mathf.Max(1e-4f, Vector3.Distance(hit, _startPivot));
        }
        else if (IsPlaneAxis(_axis))
        {
            _dragPlane = new Plane(AxisWorld(ExcludedAxis(_axis)).normalized, _startPivot);
            // If the ray misses the plane, the pivot is used instead, giving distance 0 and a
            // reference of 1e-4.
            Vector3 hit = _dragPlane.Raycast(ray, out float t) ? ray.GetPoint(t) : _startPivot;
            _refDist = Mathf.Max(1e-4f, Vector3.Distance(hit, _startPivot));
        }
        else
        {
            _axisDir = AxisWorld(_axis).normalized;
            _grabParam = ClosestParamOnAxis(ray, _startPivot, _axisDir);
            // The absolute value keeps the reference positive for a grab on the negative side. In
            // that case the signed parameter in UpdateDrag is negative, and the factor clamps to
            // 0.01.
            _refDist = Mathf.Max(1e-4f, Mathf.Abs(_grabParam));
        }
        _dragging = true;
        return true;
    }

    public override void UpdateDrag(Ray ray)
    {
        if (!_dragging)
            return;

        if (_axis == GizmoAxis.Center)
        {
            // Hit point of a camera-facing plane through the pivot -- distance from
            // the pivot is the uniform factor, so the factor is direction-agnostic.
            CameraPlanePoint(ray, _startPivot, out Vector3 hit);
            // Grabbed 2 units from the pivot with the pointer now 3 units away gives a factor of
            // 1.5. With snapping on, 1.47 rounds to 1.5.
            float factor = Mathf.Max(0.01f, Vector3.Distance(hit, _startPivot) / _refDist);
            if (_snap)
                factor = Mathf.Max(0.01f, Mathf.Round(factor * 10f) / 10f);
            for (int i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];
                if (target == null || i >= _startScales.Count)
                    continue;
                target.localScale = _startScales[i] * factor;
                // Offsets from the pivot scale by the same factor, so a multi-selection spreads or
                // gathers around the pivot.
                target.position = _startPivot + (_startPositions[i] - _startPivot) * factor;
            }
            return;
        }

        if (IsPlaneAxis(_axis))
        {
            // When the ray misses the plane, the targets keep the scale from the previous update.
            if (!_dragPlane.Raycast(ray, out float t))
                return;
            float factor = Mathf.Max(0.01f, Vector3.Distance(ray.GetPoint(t), _startPivot) / _refDist);
            if (_snap)
                factor = Mathf.Max(0.01f, Mathf.Round(factor * 10f) / 10f);
            PlaneAxes(_axis, out GizmoAxis a, out GizmoAxis c);
            for (int i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];
                if (target == null || i >= _startScales.Count)
                    continue;
                Vector3 scale = _startScales[i];
                if (Uniform)
                {
                    scale = _startScales[i] * factor;
                }
                else
                {
                    if (a == GizmoAxis.X || c == GizmoAxis.X)
                        scale.x = _startScales[i].x * factor;
                    if (a == GizmoAxis.Y || c == GizmoAxis.Y)
                        scale.y = _startScales[i].y * factor;
                    if (a == GizmoAxis.Z || c == GizmoAxis.Z)
                        scale.z = _startScales[i].z * factor;
                }
                target.localScale = scale;
            }
            return;
        }

        float param = ClosestParamOnAxis(ray, _startPivot, _axisDir);
        // With a reference of 2, a parameter of 5 gives a factor of 2.5, while a parameter of -1
        // clamps to 0.01.
        float factorAxis = Mathf.Max(0.01f, param / _refDist);
        if (_snap)
            factorAxis = Mathf.Max(0.01f, Mathf.Round(factorAxis * 10f) / 10f);
        for (int i = 0; i < _targets.Count; i++)
        {
            var target = _targets[i];
            if (target == null || i >= _startScales.Count)
                continue;
            Vector3 scale = _startScales[i];
            if (Uniform)
                scale = _startScales[i] * factorAxis;
            else
            {
                switch (_axis)
                {
                    case GizmoAxis.X: scale.x *= factorAxis; break;
                    case GizmoAxis.Y: scale.y *= factorAxis; break;
                    case GizmoAxis.Z: scale.z *= factorAxis; break;
                }
            }
            target.localScale = scale;
        }
    }
}
