using UnityEngine;

// Aim marker for a scene light, attached as a hidden child of the light. It draws along the local
// +forward (+Z) axis. The parent light's rotation carries it into world space, so the marker shows
// where the light AIMS:
//   * Directional — an aim arrow: a stem plus two head strokes.
//   * Spot        — the cone rim at range, plus four edge rays from the light to that rim. The rim is
//                   a ring whose radius is range*tan(angle/2), which follows the light's spotAngle.
// A point light has no aim, so it carries no gizmo. LightDirectionGizmo.Attach attaches nothing for
// it, and it tears down any stale gizmo when the type switches.
//
// The lines are LineRenderers. Their endpoints are rebuilt only when range, angle, type or color change.
[ExecuteAlways] // rebuilds + keeps the marker in step in edit mode, not just while playing.
public class LightDirectionGizmo : MonoBehaviour
{
  /// <summary>
  /// Attach, LateUpdate and Rebuild all find the marker root by this name, so it must stay the same
  /// in all three.
  /// </summary>
  const string RootName = "__LightAim";
  const int ConeRays = 4;
  const int CircleSegments = 28;

  [SerializeField] private Light _light;
  readonly LineRenderer[] _coneRays = new LineRenderer[ConeRays];
  private LineRenderer _axis;
  private LineRenderer _circle;
  private static Material _material; // one shared material for every gizmo line

  public static void Attach(GameObject lightGo)
  {
    if (lightGo == null) return;
    var light = lightGo.GetComponent<Light>();
    if (light == null) return;

    var gizmo = lightGo.GetComponent<LightDirectionGizmo>();
    // A point light has no aim, so it gets no marker. A stale marker, left over from when the light
    // was a spot or directional light, is removed rather than drawn. DestroyImmediate is used because
    // Object.Destroy would defer the removal.
    if (light.type == LightType.Point)
    {
      if (gizmo != null)
      {
        var root = gizmo.transform.Find(RootName);
        // The root is a separate child GameObject, so destroying only the component would leave
        // the lines drawn.
        if (root != null) Object.DestroyImmediate(root.gameObject);
        Object.DestroyImmediate(gizmo);
      }
      return;
    }

    if (gizmo == null) gizmo = lightGo.AddComponent<LightDirectionGizmo>();
    gizmo._light = light;
    gizmo.Rebuild();
  }

  private void LateUpdate()
  {
    if (_light == null) _light = GetComponent<Light>();
    if (_light == null) return; // this GameObject's light is gone
    if (_light.type == LightType.Point)
    {
      var aim = transform.Find(RootName); // no aim for a point light; Rebuild makes it again when the type switches back
      if (aim != null) Object.DestroyImmediate(aim.gameObject);
      // Recording Point makes the type check fail once the light becomes spot or directional
      // again, so Rebuild recreates the root.
      _builtType = LightType.Point;
      return;
    }
    // Approximately keeps tiny float drift from forcing a rebuild every frame.
    if (_light.type != _builtType || !Mathf.Approximately(_light.range, _builtRange) ||
        !Mathf.Approximately(_light.spotAngle, _builtAngle) || _light.color != _builtColor)
      Rebuild();
  }

  // Geometry cached against the last build so LateUpdate only redraws on an actual change.
  LightType _builtType = (LightType)(-1);
  /// <summary>
  /// -1 never matches a real light, so the first LateUpdate always rebuilds.
  /// </summary>
  float _builtRange = -1f;
  float _builtAngle = -1f;
  Color _builtColor;

  private void Rebuild()
  {
    if (_light == null) return;
    _builtType = _light.type;
    _builtRange = _light.range;
    _builtAngle = _light.spotAngle;
    _builtColor = _light.color;

    var root = transform.Find(RootName);
    if (root == null)
    {
      var go = new GameObject(RootName);
      go.transform.SetParent(transform, false);
      // DontSave keeps the marker objects out of saved scenes.
      go.hideFlags = HideFlags.DontSave;
      root = go.transform;
    }
    root.localPosition = Vector3.zero;
    root.localRotation = Quaternion.identity;
    root.localScale = Vector3.one;

    // Alpha is forced to 1 so a translucent light color still gives a visible line start. The end
    // fades to 0.35.
    var tint = _light.color; tint.a = 1f;

    if (_light.type == LightType.Directional)
    {
      // Aim arrow: a stem plus two head strokes converging on the tip.
      const float len = 3f;
      _axis = EnsureLine(root, "Axis", 2, tint);
      SetActive(_axis, true);
      _axis.useWorldSpace = false;
      _axis.SetPosition(0, Vector3.zero);
      _axis.SetPosition(1, Vector3.forward * len);
      SetActive(_circle, false);
      for (int i = 0; i < ConeRays; i++)
      {
        bool used = i < 2; // the other two are unused for a directional aim arrow
        // A ray left over from an earlier spot build is hidden so it doesn't overlap the arrow.
        var staleRay = root.Find("Ray" + i);
        if (staleRay != null) staleRay.gameObject.SetActive(false);
        var seg = EnsureLine(root, "Head" + i, 2, tint);
        SetActive(seg, used);
        if (!used) continue;
        float side = i == 0 ? 1f : -1f;
        seg.useWorldSpace = false;
        seg.SetPosition(0, Vector3.forward * len);
        // With len 3 and side +1, the stroke runs from the tip (0,0,3) back to (0.18,0,2.65).
        seg.SetPosition(1, Vector3.forward * (len - 0.35f) + new Vector3(0.18f * side, 0f, 0f));
        _coneRays[i] = seg;
      }
    }
    else
    {
      // Range is floored at 0.5 so a zero-range spot still shows a cone. For example, spotAngle 30
      // and range 10 give half = 15° and r = 10·tan15° ≈ 2.68.
      float range = Mathf.Max(0.5f, _light.range);
      float half = _light.spotAngle * Mathf.Deg2Rad * 0.5f;
      float r = range * Mathf.Tan(half); // the cone's rim radius at `range`

      SetActive(_axis, false);
      // Four edge rays from the source to the rim.
      for (int i = 0; i < ConeRays; i++)
      {
        // theta is 0, 90, 180 and 270 degrees, so the rays meet the rim at +X, +Y, -X and -Y.
        float theta = Mathf.PI * 0.5f * i;
        // A head stroke left over from an earlier directional build is hidden so it doesn't
        // overlap the cone.
        var staleHead = root.Find("Head" + i);
        if (staleHead != null) staleHead.gameObject.SetActive(false);
        var ray = EnsureLine(root, "Ray" + i, 2, tint);
        SetActive(ray, true);
        ray.useWorldSpace = false;
        ray.SetPosition(0, Vector3.zero);
        ray.SetPosition(1, new Vector3(Mathf.Cos(theta) * r, Mathf.Sin(theta) * r, range));
        _coneRays[i] = ray;
      }
      // The rim itself.
      _circle = EnsureLine(root, "EndCircle", CircleSegments + 1, tint);
      SetActive(_circle, true);
      _circle.useWorldSpace = false;
      for (int i = 0; i <= CircleSegments; i++)
      {
        float a = (Mathf.PI * 2f * i) / CircleSegments;
        _circle.SetPosition(i, new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, range));
      }
    }
  }

  static void SetActive(LineRenderer l, bool on)
  {
    // SetActive is only called when the state actually changes. A null line, one never built, is
    // ignored.
    if (l != null && l.gameObject.activeSelf != on) l.gameObject.SetActive(on);
  }

  private static LineRenderer EnsureLine(Transform root, string name, int points, Color tint)
  {
    var child = root.Find(name);
    LineRenderer lr;
    if (child == null)
    {
      var go = new GameObject(name);
      go.transform.SetParent(root, false);
      go.hideFlags = HideFlags.DontSave;
      lr = go.AddComponent<LineRenderer>();
    }
    else lr = child.GetComponent<LineRenderer>();

    // Every line shares the one cached material, so it is created only once.
    lr.material = LineMaterial();
    lr.widthMultiplier = 0.015f;
    lr.numCapVertices = 0;
    lr.alignment = LineAlignment.View;
    lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    lr.receiveShadows = false;
    lr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
    lr.positionCount = points;
    lr.startColor = tint;
    lr.endColor = new Color(tint.r, tint.g, tint.b, 0.35f); // fade with distance
    return lr;
  }

  static Material LineMaterial()
  {
    if (_material != null) return _material;
    // URP's unlit shader, with the built-in sprite shader as fallback.
    var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Sprites/Default");
    _material = new Material(shader) { name = "LightAimGizmo", hideFlags = HideFlags.DontSave };
    return _material;
  }
}
