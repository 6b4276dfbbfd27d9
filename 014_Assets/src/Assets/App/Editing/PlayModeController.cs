using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayModeController : MonoBehaviour
{
	[SerializeField] private RuntimeModelIo _editor;
	[SerializeField] private Button _enterButton;
	[SerializeField] private Button _exitButton;
	[SerializeField] private GameObject _playOverlay;
	[SerializeField] private ViewerInteractController _interact;
	[SerializeField] private GameObject[] _hideRoots;
	[SerializeField] private Behaviour[] _disableComponents;

	/// <summary>
	/// Static mirror of _active, read by PointerRouter.ModalActive to hold off editor input during
	/// play.
	/// </summary>
	public static bool Active { get; private set; }

	private bool _active;
	private readonly List<GameObject> _restoreActive = new List<GameObject>();
	private readonly List<Behaviour> _restoreEnabled = new List<Behaviour>();
	private readonly List<GameObject> _restoreHelpers = new List<GameObject>();
	private readonly Dictionary<SceneObject, string> _nameSnapshot = new Dictionary<SceneObject, string>();

	private void OnEnable()
	{
		if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
		if (_enterButton != null) _enterButton.onClick.AddListener(Enter);
		if (_exitButton != null) _exitButton.onClick.AddListener(Exit);
		if (_playOverlay != null) _playOverlay.SetActive(false);
		// Starts in the editing state: overlay hidden, interaction off.
		if (_interact != null) _interact.enabled = false;
	}

	private void OnDisable()
	{
		if (_enterButton != null) _enterButton.onClick.RemoveListener(Enter);
		if (_exitButton != null) _exitButton.onClick.RemoveListener(Exit);
	}

	private void OnDestroy()
	{
		// The editor can vanish without Exit() running; don't leave the static guard stuck (which would
		// block editor camera/selection/keyboard input in the next session).
		Active = false;
	}

	private void Update()
	{
		// Esc only exits while play is active.
		if (_active && Input.GetKeyDown(KeyCode.Escape)) Exit();
	}

	public void Enter()
	{
		// A second Enter is a no-op, so it can't overwrite the restore lists captured by the
		// first.
		if (_active) return;
		_active = true;
		Active = true;

		// Deselect through the normal selection pipeline.
		if (_editor != null && _editor.Selection != null)
			_editor.Selection.Clear();

		_restoreActive.Clear();
		if (_hideRoots != null)
			for (int i = 0; i < _hideRoots.Length; i++)
			{
				// Only roots that were active are recorded, so Exit never turns on a root that was
				// already hidden.
				if (_hideRoots[i] != null && _hideRoots[i].activeSelf)
				{
					_restoreActive.Add(_hideRoots[i]);
					_hideRoots[i].SetActive(false);
				}
			}

		_restoreEnabled.Clear();
		if (_disableComponents != null)
			for (int i = 0; i < _disableComponents.Length; i++)
			{
				// Likewise only components that were enabled are recorded and re-enabled at Exit.
				if (_disableComponents[i] != null && _disableComponents[i].enabled)
				{
					_restoreEnabled.Add(_disableComponents[i]);
					_disableComponents[i].enabled = false;
				}
			}

		// Hide the editor helper objects; the returned list holds the ones that were actually visible,
		// so only those are turned back on at Exit.
		_restoreHelpers.Clear();
		_restoreHelpers.AddRange(EditorChromeScope.Hide());

		// Reset the collider handle pool so no stale handles carry over into play.
		ColliderHandleGizmo pool = Object.FindFirstObjectByType<ColliderHandleGizmo>(FindObjectsInactive.Include);
		if (pool != null) pool.Clear();

		// Snapshot the transforms and renderers that interactions may change during play, so Exit can
		// put them back.
		PlayModeStateScope.Capture();
		// Taken after the selection is cleared, so the snapshot holds the names as they were on
		// entering play.
		SnapshotNames();

		if (_interact != null) _interact.enabled = true;
		if (_playOverlay != null) _playOverlay.SetActive(true);

		if (_editor != null)
			_editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.play.entered", "Play mode — Esc to exit."));
	}

	// Name drift watch: a rename during Play would bypass the undo stack. Snapshot at Enter, log any
	// drift at Exit (logging only, no repair).
	private void SnapshotNames()
	{
		_nameSnapshot.Clear();
		if (_editor == null || _editor.Document == null) return;
		foreach (SceneObject o in _editor.Document.Objects)
			if (o != null) _nameSnapshot[o] = o.DisplayName;
	}

	private void DiffNames()
	{
		foreach (KeyValuePair<SceneObject, string> kv in _nameSnapshot)
		{
			// Null keys and unchanged names are skipped; only real changes are logged.
			if (kv.Key == null || kv.Key.DisplayName == kv.Value) continue;
			Debug.LogWarning("[RenameTrace] play-mode drift: '" + kv.Value + "' -> '" + kv.Key.DisplayName + "'");
		}
		_nameSnapshot.Clear();
	}

	public void Exit()
	{
		// Exit without a matching Enter is a no-op, so the restore lists are never replayed twice.
		if (!_active) return;
		_active = false;
		Active = false;

		if (_playOverlay != null) _playOverlay.SetActive(false);
		if (_interact != null) _interact.enabled = false;

		// Replays the hide and disable lists in reverse role: only what Enter switched off is
		// switched back on.
		for (int i = 0; i < _restoreActive.Count; i++)
			if (_restoreActive[i] != null) _restoreActive[i].SetActive(true);
		for (int i = 0; i < _restoreEnabled.Count; i++)
			if (_restoreEnabled[i] != null) _restoreEnabled[i].enabled = true;
		for (int i = 0; i < _restoreHelpers.Count; i++)
			if (_restoreHelpers[i] != null) _restoreHelpers[i].SetActive(true);
		_restoreActive.Clear();
		_restoreEnabled.Clear();
		_restoreHelpers.Clear();

		// Put animation-mutated / swapped renderers and transforms back before the return to editing, so
		// a play-time trigger can't leave undo-less geometry or poses behind.
		PlayModeStateScope.Restore();

		// Report, without repairing, any display name that changed during play.
		DiffNames();

		if (_editor != null)
			_editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.play.exited", "Back to editing."));
	}
}
