/*
 * Lets the user resize a marker's box, sphere or capsule collider by dragging small handle objects
 * in the scene. SetTarget clears old handles, spawns one per editable feature and suppresses the
 * general gizmo controller, and Clear destroys them and lifts that suppression. Each frame
 * LateUpdate either tears everything down once the target stops being valid or moves and scales
 * the handles onto the current shape. Update runs the press, drag and release cycle. A press
 * captures a snapshot, each held frame rewrites the collider from the pointer ray, and release
 * records one undo command from the two snapshots and refreshes the section.
 */
using UnityEngine;

/// <summary>
/// Interactive collider editor: face handles for a box, radius handles for a sphere or capsule, and height handles for
/// a capsule. Dragging a box face keeps the opposite face fixed while the box grows or shrinks. Handles only live while
/// the colliders mode is on and the target's model is selected.
/// </summary>
public class ColliderHandleGizmo : MonoBehaviour
{
    [SerializeField] private GameObject _handlePrefab;
    /// <summary>
    /// Handle width as a fraction of its distance from the camera, so handles keep a roughly
    /// constant on-screen size.
    /// </summary>
    [SerializeField] private float _screenSize = 0.05f;
    [SerializeField] private Color _color = new Color(1f, 0.85f, 0.2f, 1f);
    /// <summary>
    /// Last awakened instance, read by the static PointerOverHandle; OnDestroy nulls it only if it
    /// still points here.
    /// </summary>
    private static ColliderHandleGizmo _instance;
    private readonly System.Collections.Generic.List<GameObject> _handles = new();
    private EditorColliderMarker _target;
    /// <summary>
    /// Transform whose local space DragTo and PositionHandles work in; set from the marker in
    /// SetTarget.
    /// </summary>
    private Transform _space;
    private RuntimeModelIo _editor;
    private GizmoController _gizmos;
    private CollidersSection _section;
    /// <summary>
    /// Handle picked at mouse press; its Axis, Sign and Mode decide which shape value DragTo
    /// rewrites.
    /// </summary>
    private ColliderHandlePart _active;
    /// <summary>
    /// Shape at press time, paired with the shape at release to form the undo command.
    /// </summary>
    private ColliderSnapshot _startSnap;

    /// <summary>True while a collider handle is being dragged.</summary>
    public static bool Dragging { get; private set; }

    /// <summary>
    /// PointerRouter is handed the static PointerOverHandle check at collider-handle priority.
    /// </summary>
    private void Awake() { _instance = this; Dragging = false; if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>(); PointerRouter.Register(this, PointerRouter.Priority.ColliderHandle, PointerOverHandle); }
    private void OnDestroy() { PointerRouter.Unregister(this); Clear(); if (_instance == this) _instance = null; }

    /// <summary>Section refreshed after a drag has been recorded.</summary>
    public void SetSection(CollidersSection s) { _section = s; }

    /// <summary>Set the target collider and spawn handles for it.</summary>
    public void SetTarget(EditorColliderMarker m)
    {
        // Clearing first ends any drag and removes the previous target's handles before the new
        // ones exist.
        Clear();
        // A marker without a collider stays the target but gets no handles; TargetValid then fails
        // and LateUpdate has nothing to clear.
        _target = m; if (m == null || m.Col == null) return;
        _space = m.transform;
        Spawn();
        if (Gizmos != null) { Gizmos.Suppressed = true; }
    }
    /// <summary>Destroy handles.</summary>
    public void Clear()
    {
        // Resetting both drag flags here drops a drag in progress without recording an undo entry.
        Dragging = false;
        _drag = false;
        _target = null;
        _active = null;

        for (int i = 0; i < _handles.Count; i++)
            if (_handles[i] != null) Destroy(_handles[i]);
        _handles.Clear();
        if (Gizmos != null) { Gizmos.Suppressed = false; }
    }

    /// <summary>
    /// Looked up from EditorServices and cached; the lookup repeats on later accesses while it
    /// keeps returning null.
    /// </summary>
    private GizmoController Gizmos => _gizmos != null ? _gizmos : (_gizmos = EditorServices.Get<GizmoController>());

    /// <summary>True if the pointer is over one of the spawned collider handles.</summary>
    public static bool PointerOverHandle()
    {
        // With no instance or no spawned handles this answers false without raycasting.
        if (_instance == null || _instance._handles.Count == 0) return false;
        var cam = Camera.main; if (cam == null) return false;
        var hits = Physics.RaycastAll(cam.ScreenPointToRay(Input.mousePosition));
        for (int i = 0; i < hits.Length; i++)
        {
            // GetComponentInParent lets a hit on any child collider of a prefab handle count, not
            // only the root.
            if (hits[i].collider != null && hits[i].collider.GetComponentInParent<ColliderHandlePart>() != null) return true;
        }
        return false;
    }

    private void Spawn()
    {
        var col = _target.Col; int i;
        switch (col)
        {
            case BoxCollider _:
                // Boxes get six face handles, a plus and a minus one on each local axis, all mode
                // 0.
                for (i = 0; i < 3; i++) { MakeHandle(i, +1, 0); MakeHandle(i, -1, 0); }
                break;
            // One handle on local +X is enough because a sphere's radius is the same along every
            // axis.
            case SphereCollider _:
                MakeHandle(0, +1, 1);                 // radius handle
                break;
            case CapsuleCollider cap:
            {
                int perp = cap.direction == 0 ? 1 : 0;  // radius handle on an axis perpendicular to the capsule
                MakeHandle(perp, +1, 1);
                // Height handles sit at both capsule ends on its direction axis, mode 2.
                MakeHandle(cap.direction, +1, 2); MakeHandle(cap.direction, -1, 2);
                break;
            }
        }
    }
    private void MakeHandle(int axis, int sign, int mode)
    {
        GameObject go;
        // SetActive(true) makes the copy visible even when the prefab itself is stored inactive.
        if (_handlePrefab != null) { go = Instantiate(_handlePrefab); go.SetActive(true); }
        else
        {
            go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Fallback cubes share one material, created on first need and tinted with _color;
            // Unlit/Color is tried when the URP unlit shader is not found.
            if (_mat == null)
            {
                Shader s = Shader.Find("Universal Render Pipeline/Unlit");
                if (s == null) s = Shader.Find("Unlit/Color");
                _mat = new Material(s) { color = _color };
            }
            var r = go.GetComponent<Renderer>(); r.sharedMaterial = _mat; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
        }
        go.name = "__ColHandle";
        // Handles hang under this gizmo object rather than the collider, and PositionHandles sets
        // their world position, rotation and scale every frame.
        go.transform.SetParent(transform, true);
        var part = go.GetComponent<ColliderHandlePart>();
        if (part == null) part = go.AddComponent<ColliderHandlePart>();
        // Spawn and PositionHandles both read these back, so they fix the handle's role for its
        // lifetime.
        part.Axis = axis; part.Sign = sign; part.Mode = mode;
        _handles.Add(go);
    }

    /// <summary>
    /// If any of these fails, Update ignores input and LateUpdate tears the handles down.
    /// </summary>
    private bool TargetValid =>
        _target != null && _target.Col != null && _target.gameObject.activeInHierarchy
        && EditorMode.Has(EditorCaps.Colliders) && TargetStillSelected;
    private Material _mat;
    private bool _drag;
    private SelectionService _selection;

    // True while the collider sits under a selected object, or a selected object sits under the collider.
    private bool TargetStillSelected
    {
        get
        {
            // The selection service is fetched through RuntimeModelIo and cached once found.
            if (_selection == null)
            {
                var io = EditorServices.Get<RuntimeModelIo>();
                _selection = io != null ? io.Selection : null;
            }
            if (_selection == null || !_selection.HasSelection) return false;
            for (int i = 0; i < _selection.Selected.Count; i++)
            {
                var sel = _selection.Selected[i]; if (sel == null) continue;
                // IsChildOf is also true for the transform itself, so selecting the collider's own
                // object counts.
                if (_target.transform.IsChildOf(sel.transform)
                    || sel.transform.IsChildOf(_target.transform)) return true;
            }
            return false;
        }
    }
    private void LateUpdate()
    {
        // Checking for leftover handles or drag flags keeps Clear from running every frame once
        // everything is gone.
        if (!TargetValid) { if (_handles.Count > 0 || _drag || Dragging) Clear(); return; }
        PositionHandles();
    }
    private void Update()
    {
        if (!TargetValid) return;
        var cam = Camera.main; if (cam == null) return;
        // Clicks over UI are ignored, so a press on an overlaying panel never starts a drag.
        if (!_drag && Input.GetMouseButtonDown(0) && !IsPointerOverUi())
        {
            var hits = Physics.RaycastAll(cam.ScreenPointToRay(Input.mousePosition));
            ColliderHandlePart best = null; float bestT = float.MaxValue;
            for (int i = 0; i < hits.Length; i++)
            {
                var p = hits[i].collider != null ? hits[i].collider.GetComponentInParent<ColliderHandlePart>() : null;
                // Among all handle hits the one nearest the camera wins, so a handle behind
                // another is not grabbed.
                if (p != null && hits[i].distance < bestT) { best = p; bestT = hits[i].distance; }
            }
            if (best != null)
            {
                _active = best; _startSnap = ColliderSnapshot.Capture(_target); _drag = true; Dragging = true;
            }
        }
        else if (_drag && Input.GetMouseButton(0)) DragTo(cam.ScreenPointToRay(Input.mousePosition));
        else if (_drag && Input.GetMouseButtonUp(0))
        {
            _drag = false; Dragging = false;
            // One undo command covers the whole drag, from the press-time snapshot to the shape at
            // release.
            if (_editor != null) _editor.Undo.Record(new ColliderEditCommand(_target, _startSnap, ColliderSnapshot.Capture(_target)));
            if (_section != null) _section.RefreshExternal();
        }
    }
    private void DragTo(Ray worldRay)
    {
        // The pointer ray is moved into the marker's local space so it can be compared with the
        // collider's local center and axis.
        Ray r = new Ray(_space.InverseTransformPoint(worldRay.origin), _space.InverseTransformDirection(worldRay.direction));
        int axis = _active.Axis;
        Vector3 n = Axis(axis);
        if (_active.Mode == 0 && _target.Col is BoxCollider box)
        {
            float half = box.size[axis] * 0.5f;
            float opposite = -_active.Sign * half;
            // The parameter is the distance along the axis from the current center to the point
            // nearest the pointer ray.
            float priceOnLine = ClosestParam(r, box.center, n);
            // Example: size 2, center 0, dragging the +X face gives half 1 and opposite -1;
            // pointer at 2 yields size 3 and center 0.5, so the box spans -1 to 2 and the opposite
            // face stays put. Size never drops below 0.01.
            float newSize = Mathf.Max(0.01f, Mathf.Abs(priceOnLine - opposite));
            var c = box.center; c[axis] += (priceOnLine + opposite) * 0.5f; box.center = c;
            var s = box.size; s[axis] = newSize; box.size = s;
        }
        else if (_active.Mode == 1 && _target.Col is SphereCollider sph)
        {
            // Radius becomes the absolute distance along the handle axis from center to pointer
            // point, at least 0.01.
            sph.radius = Mathf.Max(0.01f, Mathf.Abs(ClosestParam(r, sph.center, n)));
        }
        else if (_target.Col is CapsuleCollider cap)
        {
            // Height handles set height to twice the pointer distance but never below the
            // diameter: radius 0.5 with distance 0.3 gives max(1, 0.6) = 1.
            if (_active.Mode == 1) cap.radius = Mathf.Max(0.01f, Mathf.Abs(ClosestParam(r, cap.center, n)));
            else cap.height = Mathf.Max(cap.radius * 2f, Mathf.Abs(ClosestParam(r, cap.center, n)) * 2f);
        }

        // Rebuilding on every drag frame keeps the drawn wireframe in step with the changed shape.
        if (_target.Wire != null) _target.Wire.Rebuild();
    }

    private void PositionHandles()
    {
        var cam = Camera.main; if (cam == null) return;
        var col = _target.Col;
        for (int i = 0; i < _handles.Count; i++)
        {
            var go = _handles[i]; if (go == null) continue;
            var part = go.GetComponent<ColliderHandlePart>();
            Vector3 local = FeatureLocal(col, part);
            Vector3 world = _space.TransformPoint(local);
            go.transform.position = world;
            go.transform.rotation = Quaternion.identity;
            // Scale grows with camera distance: at distance 10 with _screenSize 0.05 the handle is
            // 0.5 units wide.
            float size = Mathf.Max(0.0001f, Vector3.Distance(cam.transform.position, world) * _screenSize);
            go.transform.localScale = new Vector3(size, size, size);
        }
    }
    /// <summary>Collider-local handle position for one feature (box face = center + axis*sign*half; radius = center + axis*radius;
    /// capsule end = center + axis*sign*height/2).</summary>
    private static Vector3 FeatureLocal(Collider col, ColliderHandlePart p)
    {
        Vector3 a = Axis(p.Axis);
        switch (col)
        {
            case BoxCollider b: return b.center + a * (p.Sign * b.size[p.Axis] * 0.5f);
            case SphereCollider s: return s.center + a * s.radius;
            case CapsuleCollider c: return p.Mode != 1 ? c.center + a * (p.Sign * c.height * 0.5f) : c.center + a * c.radius;
        }
        // Any other collider type puts the handle at the local origin.
        return Vector3.zero;
    }
    /// <summary>
    /// Any index other than 0 or 1 maps to Z.
    /// </summary>
    private static Vector3 Axis(int a) => a == 0 ? Vector3.right : a == 1 ? Vector3.up : Vector3.forward;

    // Closest point on a 3D line (point origin, dir) to a ray (returns param on the line).
    private static float ClosestParam(Ray ray, Vector3 lineOrigin, Vector3 lineDir)
    {
        // Closest-approach solve for two lines with unit directions; the ray counts as an infinite
        // line, so the result is not clamped. Example: line through the origin along X, ray from
        // (2,0,-5) along Z gives dot 0, denom 1, a -2, e 5, so the result is 2.
        Vector3 d1 = lineDir.normalized, d2 = ray.direction.normalized, w = lineOrigin - ray.origin;
        float dot = Vector3.Dot(d1, d2), denom = 1f - dot * dot;
        // A nearly parallel ray has no unique closest point; 0 places the result at the line
        // origin, the collider center.
        if (Mathf.Abs(denom) < 1e-6f) return 0f;
        float a = Vector3.Dot(d1, w), e = Vector3.Dot(d2, w);
        return (dot * e - a) / denom;
    }
    private static bool IsPointerOverUi() { var es = UnityEngine.EventSystems.EventSystem.current; return es != null && es.IsPointerOverGameObject(); }

}
/// <summary>
/// Axis is 0, 1 or 2 for X, Y or Z, Sign +1 or -1 picks the end, and Mode is 0 for a box face, 1
/// for a radius, 2 for a capsule end.
/// </summary>
public class ColliderHandlePart : MonoBehaviour { public int Axis, Sign, Mode; }
