/*
 * Makes a two-point LineRenderer look perspective-correct by setting each end's width from its
 * distance to a camera, and dimming and fading each end as it gets thinner. Each Update reads
 * positions 0 and 1, computes both widths, and returns early if neither changed. Otherwise it
 * moves the two keys of a reused width curve and rebuilds a reused two-key gradient. Init may
 * supply the camera and limits; Start falls back to Camera.main.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class PerspectiveLineRenderer : MonoBehaviour
{
    private Camera _mainCamera;
    private LineRenderer _lineRenderer;
    private AnimationCurve _widthCurve;
    private Gradient _gradient;
    private readonly GradientColorKey[] _colorKeys = new GradientColorKey[2];
    private readonly GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[2];
    
    /// <summary>
    /// NaN never compares approximately equal, so the first Update with two points always applies
    /// widths and colours.
    /// </summary>
    private float _lastWidthA = float.NaN;
    private float _lastWidthB = float.NaN;

    private float _scaleFactor = 10f;
    private float _minWidth = 0.1f;
    private float _maxWidth = 5f;
    
    /// <summary>
    /// A camera given here before Start is kept, since Start only fills a missing camera.
    /// </summary>
    public void Init(float scaleFactor, float minWidth, float maxWidth,Camera camera)
    {
        _scaleFactor = scaleFactor;
        _minWidth = minWidth;
        _maxWidth = maxWidth;
        _mainCamera = camera;
    }
    
    void Start()
    {
        if (!_lineRenderer)
        {
            _lineRenderer = GetComponent<LineRenderer>();
        }
        if (!_mainCamera)
        {
            _mainCamera = Camera.main;
        }
    }
    
    void Update()
    {
        // Only the first two positions are used; with fewer, the renderer is left as it is.
        if (_lineRenderer.positionCount < 2)
            return;
        
        if (_widthCurve == null)
        {
            // The curve is made once with exactly two keys, so MoveKey indices 0 and 1 always
            // exist.
            _widthCurve = new AnimationCurve(
                new Keyframe(0f, _minWidth),
                new Keyframe(1f, _minWidth));
            _gradient = new Gradient();
        }

        Vector3 pointA = _lineRenderer.GetPosition(0);
        Vector3 pointB = _lineRenderer.GetPosition(1);
        
        float widthA = CalculateWidthBasedOnPerspective(pointA);
        float widthB = CalculateWidthBasedOnPerspective(pointB);

        if (Mathf.Approximately(widthA, _lastWidthA) && Mathf.Approximately(widthB, _lastWidthB))
            return;

        _lastWidthA = widthA;
        _lastWidthB = widthB;

        _widthCurve.MoveKey(0, new Keyframe(0f, widthA));
        _widthCurve.MoveKey(1, new Keyframe(1f, widthB));
        
        _lineRenderer.widthCurve = _widthCurve;
        
        // Hue and saturation come from the current end colours; only brightness and alpha are
        // replaced.
        Color.RGBToHSV(_lineRenderer.startColor, out var h0, out var s0, out var v0);
        Color.RGBToHSV(_lineRenderer.endColor,  out var h1, out var s1, out var v1);
        
        // Brightness and alpha are twice the width, capped at 1: width 0.25 gives 0.5, and width
        // 0.5 or more gives 1.
        v0 = Mathf.Clamp(widthA * 2f, 0f, 1f);
        v1 = Mathf.Clamp(widthB * 2f, 0f, 1f);
        
        float alpha0 = Mathf.Clamp(widthA * 2f, 0f, 1f);
        float alpha1 = Mathf.Clamp(widthB * 2f, 0f, 1f);
        _colorKeys[0] = new GradientColorKey(Color.HSVToRGB(h0, s0, v0), 0f);
        _colorKeys[1] = new GradientColorKey(Color.HSVToRGB(h1, s1, v1), 1f);
        
        _alphaKeys[0] = new GradientAlphaKey(alpha0, 0f);
        _alphaKeys[1] = new GradientAlphaKey(alpha1, 1f);
        
        _gradient.SetKeys(_colorKeys, _alphaKeys);
        _lineRenderer.colorGradient = _gradient;
    }

    private float CalculateWidthBasedOnPerspective(Vector3 worldPoint)
    {
        const float minDistance = 10f;
        const float maxDistance = 100f;

        var cam = _mainCamera;
        // Viewport z at or below zero means the point is at or behind the camera.
        if (cam.WorldToViewportPoint(worldPoint).z <= 0f)
            return _minWidth;
        
        float dist = Vector3.Distance(cam.transform.position, worldPoint);
        dist = Mathf.Clamp(dist, minDistance, maxDistance);

        // Distance is clamped to 10–100, so the raw width ranges from scaleFactor to ten times it:
        // scaleFactor 0.5 at distance 50 gives 0.5/0.5 = 1.
        return Mathf.Clamp(_scaleFactor / (dist / maxDistance), _minWidth, _maxWidth);
    }
    
}
