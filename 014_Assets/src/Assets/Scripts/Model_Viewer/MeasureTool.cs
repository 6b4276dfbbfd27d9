using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Measures real distances on the current model: click two points, a billboard label shows their distance in meters.
/// Points snap to the nearest mesh surface beneath the cursor; a ground plane (y = 0) catches clicks that miss the model.
/// </summary>
public class MeasureTool : MonoBehaviour
{
    /// <summary>
    /// The last Awake wins. OnDestroy clears it only when it still points here, so a newer instance
    /// is not wiped.
    /// </summary>
    public static MeasureTool Instance;

    [SerializeField] private Transform _targetsRoot;
    [SerializeField] private Button    _toggleButton;
    [SerializeField] private TMP_Text  _toggleLabel;

    private bool        _active;
    private bool        _hasA;
    private Vector3     _pointA;
    private GameObject  _markerA, _markerB, _lineGo, _labelGo;
    private Vector2     _pressPos;
    private bool        _pending;

    /// <summary>True while measure mode is toggled on; the camera interaction controller yields to it.</summary>
    public static bool Active => Instance != null && Instance._active;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void OnEnable()
    {
        if (_toggleButton != null) _toggleButton.onClick.AddListener(Toggle);
        ApplyToggleLabel();
        // The locale event is static, so this subscription is paired with OnDisable to keep a
        // disabled or destroyed tool from being called.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        if (_toggleButton != null) _toggleButton.onClick.RemoveListener(Toggle);
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale) => ApplyToggleLabel();

    private void ApplyToggleLabel()
    {
        if (_toggleLabel == null) return;
        _toggleLabel.text = _active
            ? ModelViewLocalization.Get("model_view.measure.toggle_active", "Measuring…")
            : ModelViewLocalization.Get("model_view.measure.toggle_idle", "Measure");
    }

    public void Toggle()
    {
        _active = !_active;
        // Turning off drops any half-finished measurement along with its visuals.
        if (!_active)
        {
            ClearVisuals();
            _hasA = false;
        }
        ApplyToggleLabel();
    }

    private void Update()
    {
        if (!_active) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ClearVisuals();
            _hasA = false;
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            _pressPos   = Input.mousePosition;
            // A press that starts over UI is never treated as a measure click, whatever happens on
            // release.
            _pending    = !IsPointerOverUi();
            return;
        }
        if (_pending && Input.GetMouseButtonUp(0))
        {
            _pending = false;
            // More than 6 pixels between press and release counts as a camera drag.
            if (((Vector2)Input.mousePosition - _pressPos).magnitude > 6f) return; // drag, not a point
            var cam = Camera.main;
            if (cam == null) return;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            if (!TryHit(ray, out var hit)) return;

            // The first click wipes the previous measurement. The second draws the result and
            // resets _hasA, so the next click starts over.
            if (!_hasA)
            {
                ClearVisuals();
                _pointA = hit;
                _hasA   = true;
                _markerA = MakeMarker(hit);
            }
            else
            {
                _hasA = false;
                _markerB = MakeMarker(hit);
                DrawLine(_pointA, hit);
            }
        }
    }

    private bool TryHit(Ray ray, out Vector3 point)
    {
        point = default;
        if (_targetsRoot != null && MeshRaycaster.Raycast(_targetsRoot.gameObject, ray, out var d))
        {
            point = ray.GetPoint(d);
            return true;
        }
        // Ground-plane fallback at y = 0. Rays nearly parallel to it are skipped to avoid dividing
        // by ~0. Example: origin y = 10 with direction y = -0.5 gives groundDist 20. Hits behind
        // the camera or 1000+ units away are rejected.
        if (Mathf.Abs(ray.direction.y) > 1e-4f)
        {
            float groundDist = -ray.origin.y / ray.direction.y;
            if (groundDist > 0f && groundDist < 1000f)
            {
                point = ray.GetPoint(groundDist);
                return true;
            }
        }
        return false;
    }

    private GameObject MakeMarker(Vector3 pos)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.name = "__MeasureMarker";
        var col = go.GetComponent<Collider>();
        // The primitive's collider is removed, so the marker is purely visual.
        if (col != null) Destroy(col);
        go.transform.SetParent(transform, true);
        go.transform.position = pos;
        go.transform.localScale = Vector3.one * 0.15f;
        var rend = go.GetComponent<Renderer>();
        // The URP unlit shader is tried first, then the built-in one, so the marker colour works
        // under either pipeline.
        var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
        rend.sharedMaterial = new Material(shader) { color = new Color(1f, 0.55f, 0.1f, 1f) };
        return go;
    }

    private void DrawLine(Vector3 a, Vector3 b)
    {
        _lineGo = new GameObject("__MeasureLine");
        _lineGo.transform.SetParent(transform, true);
        var lr = _lineGo.AddComponent<LineRenderer>();
        lr.positionCount = 2;
        lr.SetPosition(0, a);
        lr.SetPosition(1, b);
        lr.startWidth = lr.endWidth = 0.015f;
        var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
        lr.material = new Material(shader) { color = new Color(1f, 0.55f, 0.1f, 1f) };

        _labelGo = new GameObject("__MeasureLabel");
        _labelGo.transform.SetParent(transform, true);
        // The label sits at the segment's midpoint, raised 0.3 units so it does not overlap the
        // line.
        _labelGo.transform.position = (a + b) * 0.5f + Vector3.up * 0.3f;
        var tmp = _labelGo.AddComponent<TextMeshPro>();
        tmp.text = ModelViewLocalization.Format(
            "model_view.measure.distance_meters",
            "{0} m",
            Vector3.Distance(a, b).ToString("0.00"));
        tmp.fontSize = 8f;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.color = new Color(1f, 0.75f, 0.3f, 1f);
        tmp.outlineWidth = 0.2f;
        _labelGo.AddComponent<MeasureBillboard>();
    }

    private void ClearVisuals()
    {
        if (_markerA  != null) Destroy(_markerA);
        if (_markerB  != null) Destroy(_markerB);
        if (_lineGo   != null) Destroy(_lineGo);
        if (_labelGo  != null) Destroy(_labelGo);
    }

    private static bool IsPointerOverUi()
    {
        var es = UnityEngine.EventSystems.EventSystem.current;
        return es != null && es.IsPointerOverGameObject();
    }
}

/// <summary>Rotates a world-space visual toward the camera each frame (simple world-space "billboard").</summary>
public class MeasureBillboard : MonoBehaviour
{
    private void LateUpdate()
    {
        var cam = Camera.main;
        if (cam != null) transform.rotation = cam.transform.rotation;
    }
}
