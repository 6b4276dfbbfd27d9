using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A group node. It spawns one ProjectMark per description, owns them, and drives their fold,
/// unfold and float motion through UpdateGroup.
/// </summary>
public class GroupMark : BaseMark
{
    [SerializeField] LineRenderer _bridgeLine;
    [SerializeField] LineRenderer _centerLine;
    [SerializeField] private TextMeshPro _tagText;
    [SerializeField] private ProjectMark _projectMarkPrefab;
    [SerializeField] private List<ProjectDescription> _projectDescriptions;
    [SerializeField] private GraphPoint _graphPoint;
    [SerializeField] private GraphController _graphController;

    [field: SerializeField] public string departmentTag { get; private set; }

    // "Outward" spray
    [Header("Outward Unfold (with lines / outward targets)")]
    [SerializeField] private float _outwardDistance = 9.5f;   // how far outside from group center
    [SerializeField] private float _sideSpreadRadius = 8f;    // sideways spread around the outward axis
    [SerializeField, Range(10f, 180f)] private float _angleSpanDeg = 160f; // spread across a fan around the axis
    [SerializeField] private float _radialStepPerMark = 0.9f; // extra outward per ordered slot
    [SerializeField] private float _microJitter = 0.35f;      // tiny XY/side jitter to avoid stacking

    // Orbit ring (no lines)
    [Header("Orbit Around Group (no lines)")]
    [SerializeField] private float _orbitRadius = 9f;         // base radius around group
    [SerializeField] private float _orbitRadiusSpread = 2f;   // random spread added per mark
    [SerializeField] private float _orbitRadialStepPerMark = 0.25f; // small per-slot incremental push
    [SerializeField, Range(0f, 45f)] private float _orbitAngleJitterDeg = 10f; // jitter around each slot
    [SerializeField] private float _orbitJitter = 0.45f;      // jitter in the ring plane
    [SerializeField] private float _orbitThickness = 1.35f;   // vertical extra offset along axis (optional)

    private readonly List<ProjectMark> _projectMarks = new List<ProjectMark>();

    public BaseMark Parent { get; private set; }
    public bool IsConnected { get; private set; }

    private bool _isUnfolded = true;
    private bool _isActive = true;
    private Transform _camTransform;
    private Transform _labelTransform;
    private ProjectsHubManager _host;

    public static event System.Action<ProjectMark, ProjectDescription> OnProjectMarkCreated;
    public static event System.Action<ProjectMark> OnProjectMarkRemoveStart;

    // ---------- Init ----------

    public void Init(
        ScreenSpaceOutlineRenderer outlineService,
        BaseMark parent,
        Camera camera,
        List<ProjectDescription> marks,
        Color color)
    {
        Parent = parent;
        _host = ServiceLocator.Resolve<ProjectsHubManager>();

        // base.Init resolves the navigator, which SetStatus later relies on.
        base.Init(color);

        if (_graphPoint == null) _graphPoint = GetComponent<GraphPoint>();
        if (_graphPoint == null) _graphPoint = gameObject.AddComponent<GraphPoint>();
        if (_graphController != null)
        {
            _graphPoint.Init(_graphController);
            outlineService.RegisterGraphController(_graphController);
        }

        // The list is copied so that ClearMarks, which clears this list, never empties the
        // caller's list.
        _projectDescriptions = marks != null
            ? new List<ProjectDescription>(marks)
            : new List<ProjectDescription>();

        // The group tag comes from the first description. An empty group is tagged "Other".
        departmentTag = _projectDescriptions.Count > 0 ? _projectDescriptions[0].MainTag : "Other";
        // The parent of the text is rotated, not the text itself, so the whole label turns toward
        // the camera.
        _labelTransform = _tagText != null ? _tagText.transform.parent : null;

        Vector3 start = transform.position;

        for (int i = 0; i < _projectDescriptions.Count; i++)
        {
            var item = Instantiate(_projectMarkPrefab, start, Quaternion.identity);

            // This is a placeholder target. Real targets come later from SetOutwardUnfoldTargets
            // or SetSparseUnfoldTargets.
            item.Init(this, start + Vector3.right * 0.01f, _projectDescriptions[i], color, _host);

            _projectMarks.Add(item);

            if (_graphController != null)
            {
                var gp = item.GetComponent<GraphPoint>();
                if (gp == null) gp = item.gameObject.AddComponent<GraphPoint>();
                gp.Init(_graphController);
            }

            // Raised after Init, so subscribers already see Data set and the mark in the registry.
            OnProjectMarkCreated?.Invoke(item, _projectDescriptions[i]);
        }

        _isUnfolded = true;
        _isActive = true;
        // ProjectMark.Init leaves each mark inactive. SetFoldStatus(true) activates it again.
        for (int i = 0; i < _projectMarks.Count; i++)
            _projectMarks[i].SetFoldStatus(true); // start visible; external service sets actual targets

        _camTransform = camera != null ? camera.transform : null;
    }

    // ---------- Targeting from external service ----------

    /// <summary>
    /// OUTWARD (with lines): sets targets strictly *outside* the group, around the provided outward axis.
    /// Includes sideways spray + fan + radial separation so lines don't overlap.
    /// </summary>
    public void SetOutwardUnfoldTargets(Vector3 graphCenter)
    {
        if (_projectMarks.Count == 0) return;

        var center = transform.position;

        // Outward axis from graph center => this group center
        var axis = (center - graphCenter);
        // When the group sits on the graph center there is no direction. The code falls back to
        // the direction from the world origin, or a random one if the group sits there too.
        if (axis.sqrMagnitude < 1e-4f)
            axis = (center.sqrMagnitude > 1e-4f) ? center : Random.onUnitSphere;

        var outward = axis.normalized;

        // Build orthonormal basis {side, perpendicular} for the fan & spray
        var worldUp = Vector3.up;
        var side = Vector3.Cross(worldUp, outward);
        // When outward is parallel to world up, the cross product is zero, so world right is used
        // to build the basis instead.
        if (side.sqrMagnitude < 1e-4f)
            side = Vector3.Cross(Vector3.right, outward);
        side.Normalize();
        var perp = Vector3.Cross(outward, side).normalized;

        int count = _projectMarks.Count;
        // Clamped again so a serialized value outside the Range attribute still gives a fan of 10
        // to 180 degrees.
        float fanRad = Mathf.Deg2Rad * Mathf.Clamp(_angleSpanDeg, 10f, 180f);
        // halfIndex centers the radial steps. With 5 marks it is 2, so the extras run from -1.8 to
        // +1.8 and the distances from 7.7 to 11.3 with the defaults. With the defaults the outward
        // offset stays positive for up to 22 marks (10.5 × 0.9 = 9.45 < 9.5).
        float halfIndex = (count - 1) * 0.5f;

        for (int i = 0; i < count; i++)
        {
            // Evenly spread angle around the outward axis
            float t = (count <= 1) ? 0.5f : (float)i / (float)(count - 1);
            // With the default 160 degrees, the angles run from -80 to +80 degrees, measured from
            // the side axis in the side/perp plane. A single mark gets angle 0 and points along
            // side.
            float ang = Mathf.Lerp(-fanRad * 0.5f, fanRad * 0.5f, t);

            var lateral = Mathf.Cos(ang) * side + Mathf.Sin(ang) * perp;

            // Small radial increment so marks don’t sit exactly on the same sphere
            float radialExtra = (i - halfIndex) * _radialStepPerMark;

            // Micro-jitter on the outward plane to avoid precise ties
            var microJitter = (side * (Random.value - 0.5f) + perp * (Random.value - 0.5f)) * _microJitter;

            // Final target strictly outside, spread sideways
            var target = center
                       + outward * (_outwardDistance + radialExtra)
                       + lateral * _sideSpreadRadius
                       + microJitter;

            var mark = _projectMarks[i];
            // Destroyed marks compare equal to null in Unity and are skipped.
            if (mark == null) continue;

            mark.SetUnfoldTarget(target);
            // SetUnfoldTarget activates only marks that are already unfolded. This call forces
            // every mark out and restarts its travel.
            mark.SetFoldStatus(true);
        }
    }

    /// <summary>
    /// ORBIT (no lines): spawns marks around the group center in a sparse ring on the plane
    /// perpendicular to 'axis'. Each mark keeps its own home target.
    /// </summary>
    public void SetSparseUnfoldTargets(Vector3 axis)
    {
        if (_projectMarks.Count == 0) return;

        var center = transform.position;

        if (axis.sqrMagnitude < 1e-4f) axis = Vector3.forward;
        axis.Normalize();

        var worldUp = Vector3.up;
        var side = Vector3.Cross(worldUp, axis);
        if (side.sqrMagnitude < 1e-4f) side = Vector3.Cross(Vector3.right, axis);
        side.Normalize();
        var perp = Vector3.Cross(axis, side).normalized;

        int count = _projectMarks.Count;
        float halfIndex = (count - 1) * 0.5f;

        // The radius is floored at 0.01, and negative spread, jitter or thickness become 0.
        float baseRadius = Mathf.Max(0.01f, _orbitRadius);
        float spread = Mathf.Max(0f, _orbitRadiusSpread);
        float radialStep = _orbitRadialStepPerMark;

        float angleJitter = Mathf.Deg2Rad * Mathf.Clamp(_orbitAngleJitterDeg, 0f, 45f);
        float ringJitter = Mathf.Max(0f, _orbitJitter);
        float thickness = Mathf.Max(0f, _orbitThickness);

        // Global random offset to reduce alignment artifacts when multiple groups exist
        float globalOffset = Random.value * Mathf.PI * 2f;

        for (int i = 0; i < count; i++)
        {
            // Dividing by count rather than count - 1 closes the ring without a duplicate slot.
            // For example, 4 marks sit at 0, 90, 180 and 270 degrees plus the offset.
            float frac = (float)i / (float)count;
            float baseAng = globalOffset + frac * Mathf.PI * 2f;
            float ang = baseAng + Random.Range(-angleJitter, angleJitter);

            float radialPush = (i - halfIndex) * radialStep; // small incremental growth
            // Example with the defaults and 3 marks: the pushes are -0.25, 0 and +0.25, and the
            // spread adds ±1, so r falls between 7.75 and 10.25.
            float r = baseRadius + radialPush + Random.Range(-spread * 0.5f, spread * 0.5f);

            var u = Mathf.Cos(ang) * side + Mathf.Sin(ang) * perp;

            var inRingJitter = (side * (Random.value - 0.5f) + perp * (Random.value - 0.5f)) * ringJitter;
            // This offset runs along the axis, which gives the ring its thickness.
            float zJitter = (thickness <= 0f) ? 0f : Random.Range(-thickness, thickness);

            var target = center + (u * r) + (axis * zJitter) + inRingJitter;

            var mark = _projectMarks[i];
            if (mark == null) continue;

            mark.SetUnfoldTarget(target);
            mark.SetFoldStatus(true);
        }
    }

    // ---------- / Init & Targets ----------

    public void ClearMarks()
    {
        // Subscribers receive the remove event while the object still exists. Destroy takes effect
        // only at the end of the frame.
        for (int i = _projectMarks.Count - 1; i >= 0; i--)
        {
            ProjectMark mark = _projectMarks[i];

            if (mark == null)
                continue;

            OnProjectMarkRemoveStart?.Invoke(mark);
            Destroy(mark.gameObject);
        }

        _projectMarks.Clear();
        // The descriptions are cleared as well, so a cleared group holds no data.
        _projectDescriptions?.Clear();
    }

    /// <summary>
    /// Writes indices 0 and 1, so the line needs at least two positions.
    /// </summary>
    public void DrawLines(GroupMark neighbour, LineRenderer line, Color a, Color b)
    {
        line.startColor = a;
        line.endColor = b;

        line.SetPosition(0, transform.position);
        line.SetPosition(1, neighbour.Position);
    }

    /// <summary>
    /// Call this every frame. The label faces the camera even when the group is inactive.
    /// </summary>
    public void UpdateGroup(float speedCoef)
    {
        // Keep label facing the camera
        if (_labelTransform != null && _camTransform != null)
            _labelTransform.rotation = _camTransform.rotation;

        if (!_isActive)
            return;

        int count = _projectMarks.Count;
        for (int i = 0; i < count; i++)
        {
            var mark = _projectMarks[i];
            if (mark == null) continue;

            if (_camTransform != null)
                mark.LookAtCamera(_camTransform.rotation);

            // Unfolded and not arrived means move out; unfolded and arrived means float; folded
            // and HasReachUnfoldPos means move back. A folded mark that has finished returning
            // does nothing.
            if (mark.IsUnfolded)
            {
                if (!mark.HasReachUnfoldPos)
                    mark.Unfold(speedCoef);
                else
                    mark.Float(speedCoef);
            }
            else if (mark.HasReachUnfoldPos)
            {
                mark.Fold(speedCoef);
            }
        }
    }

    /// <summary>
    /// Selecting a group toggles its marks instead of applying the base selection. The material and
    /// navigator target stay unchanged. Direct clicks over UI are ignored.
    /// </summary>
    public override void Select(bool isDirectSelect)
    {
        if (isDirectSelect && !IsPointerOnMarkNotObstructed())
            return;

        _isUnfolded = !_isUnfolded;
        SetStatus(_isUnfolded);
    }

    public void SetStatus(bool v, bool fromUIToogle = false)
    {
        // Only a UI toggle overrides the state. Otherwise the current _isUnfolded is applied
        // again.
        if (fromUIToogle)
            _isUnfolded = v;

        _isActive = true;

        int count = _projectMarks.Count;
        for (int i = 0; i < count; i++)
        {
            var item = _projectMarks[i];
            if (item == null) continue;
            item.SetFoldStatus(_isUnfolded);
        }

        if (_isUnfolded)
            _navigator.SetMidlePoint(this);
    }

    /// <summary>
    /// Destroying a group destroys all of its project marks.
    /// </summary>
    private void OnDestroy() => ClearMarks();
}
