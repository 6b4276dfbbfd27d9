using UnityEngine;

/// <summary>
/// Navigation cube: a rotated cube rendered by a second camera. Clicking a face, edge or corner
/// snaps the main view through <see cref="ViewPresetController"/>. The nav camera's normalized
/// rect is moved every frame so it sits flush left of the anchor panel.
/// </summary>
public class NavigationCube : MonoBehaviour
{
	/// <summary>
	/// Serialized fields may be left empty; each use below checks for null first.
	/// </summary>
	[SerializeField] private Camera _navCamera;
	[SerializeField] private Transform _cube;
	[SerializeField] private ViewPresetController _presets;
	[SerializeField] private RectTransform _anchorPanel;

	/// <summary>Normalized width of the flush gap next to the panel.</summary>
	[SerializeField, Range(0f, 0.05f)] private float _panelGap = 0.006f;

	/// <summary>
	/// Reused buffer for GetWorldCorners so the per-frame anchoring allocates nothing; index 0 is
	/// the bottom-left corner.
	/// </summary>
	private readonly Vector3[] _corners = new Vector3[4];

	/// <summary>Active instance for <see cref="ModelViewCamera"/>'s mouse-arbitration query.</summary>
	private static NavigationCube _instance;

	/// <summary>
	/// True when the cursor is over the nav-cube viewport — <see cref="ModelViewCamera"/>
	/// yields its drag/dolly/pan input to the cube's own click-snap handling.
	/// </summary>
	public static bool PointerOverViewport()
	{
		if (_instance == null || _instance._navCamera == null) return false;
		// pixelRect and Input.mousePosition are both in screen pixels, so no conversion is needed.
		return _instance._navCamera.pixelRect.Contains(Input.mousePosition);
	}

	private void OnEnable()
	{
		// The most recently enabled cube answers PointerOverViewport.
		_instance = this;
		if (_presets == null) _presets = EditorServices.Get<ViewPresetController>();
	}

	private void OnDisable()
	{
		// Clear only if still registered, so disabling an older cube does not unregister a newer
		// one.
		if (_instance == this) _instance = null;
	}

	private void Update()
	{
		var cam = Camera.main;
		if (cam == null || _cube == null) return;

		// Cube mirrors the main camera orientation so the marked face stays the real face.
		_cube.rotation = Quaternion.Inverse(cam.transform.rotation);

		// Keep the nav camera's rect flush against the anchor panel every frame.
		AnchorToPanel();

		// Click → map the hit point (in cube-local space) onto a snap axis.
		if (Input.GetMouseButtonDown(0) && _navCamera != null)
		{
			var ray = _navCamera.ScreenPointToRay(Input.mousePosition);
			// Only hits on the cube's own collider within 100 units count as clicks.
			if (Physics.Raycast(ray, out var hit, 100f) && hit.transform == _cube)
				SnapFromHit(hit.point);
		}
	}

	private void AnchorToPanel()
	{
		if (_anchorPanel == null || _navCamera == null) return;
		float sw = Screen.width;
		if (sw <= 0f) return;

		// Looked up lazily and cached; the lookup repeats only while no canvas is found.
		if (_anchorCanvas == null) _anchorCanvas = _anchorPanel.GetComponentInParent<Canvas>();

		// The panel stays active while collapsed — it reports collapse via an alpha-0
		// CanvasGroup, so read that instead of the transform.
		if (!_anchorGroupChecked)
		{
			_anchorGroup = _anchorPanel.GetComponent<CanvasGroup>();
			_anchorGroupChecked = true;
		}

		var overlay = _anchorCanvas == null || _anchorCanvas.renderMode == RenderMode.ScreenSpaceOverlay;
		// Overlay canvases need a null camera for WorldToScreenPoint.
		Camera uiCam = overlay ? null : _anchorCanvas.worldCamera;

		// Collapsed panel → cube returns flush-right.
		float leftPx;
		if (_anchorGroup != null && _anchorGroup.alpha < 0.5f)
		{
			leftPx = sw;
		}
		else
		{
			_anchorPanel.GetWorldCorners(_corners);
			leftPx = RectTransformUtility.WorldToScreenPoint(uiCam, _corners[0]).x;
		}

		var rect = _navCamera.rect;
		// Example: panel left edge at 1440 px of 1920 gives 0.75; with width 0.1 and gap 0.006, x
		// = 0.644. When collapsed, 1 - 0.1 - 0.006 = 0.894, and the clamp keeps the rect on
		// screen.
		var x = Mathf.Clamp(leftPx / sw - rect.width - _panelGap, 0f, 1f - rect.width);
		// Skips reassigning the rect when it has not moved.
		if (!Mathf.Approximately(x, rect.x))
			_navCamera.rect = new Rect(x, rect.y, rect.width, rect.height);
	}

	// Cached panel canvas + visibility group.
	private Canvas _anchorCanvas;
	private CanvasGroup _anchorGroup;
	private bool _anchorGroupChecked;

	/// <summary>Fraction of the cube half-extent beyond which a hit counts toward that axis.</summary>
	[SerializeField, Range(0.2f, 0.9f)] private float _faceThreshold = 0.55f;

	private void SnapFromHit(Vector3 worldPoint)
	{
		// Local-space coords of the click inside the cube → which axis the click hit.
		var local = _cube.InverseTransformPoint(worldPoint);
		// Example: the default 0.55 gives t = 0.275, so a hit at (0.4, 0.3, 0.1) yields (1, 1, 0),
		// an edge.
		float t = 0.5f * _faceThreshold; // unit-cube half-extent * threshold
		var dir = new Vector3(
			local.x > t ? 1f : (local.x < -t ? -1f : 0f),
			local.y > t ? 1f : (local.y < -t ? -1f : 0f),
			local.z > t ? 1f : (local.z < -t ? -1f : 0f));

		// If no face axis dominates (e.g. click near a face center), pick the dominant axis.
		if (dir == Vector3.zero)
		{
			float ax = Mathf.Abs(local.x), ay = Mathf.Abs(local.y), az = Mathf.Abs(local.z);
			// Ties go to x, then y. Mathf.Sign(0) is 1, so the result is never zero.
			if (ax >= ay && ax >= az) dir.x = Mathf.Sign(local.x);
			else if (ay >= az) dir.y = Mathf.Sign(local.y);
			else dir.z = Mathf.Sign(local.z);
		}

		// Normalizing gives edges and corners unit length, e.g. (1, 1, 0) becomes about (0.707,
		// 0.707, 0).
		if (_presets != null) _presets.SnapLook(-dir.normalized); // viewDir = look direction
	}

}
