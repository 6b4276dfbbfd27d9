using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Collapsible header for one post-effect group in the Post tab: a toggle button plus any number of
/// rows that get shown/hidden in place (label, toggle, slider each as its own row).
/// </summary>
public class PostEffectFold : MonoBehaviour
{
	[SerializeField] private Button _header;
	[SerializeField] private TMP_Text _label;
	[SerializeField] private string _title;
	[SerializeField] private string _titleKey;
	[SerializeField] private GameObject[] _rows;
	[SerializeField] private bool _startExpanded;
	[SerializeField] private RectTransform _arrow;

	private bool _expanded;

	private void Awake()
	{
		if (_header != null) _header.onClick.AddListener(Toggle);
		_expanded = _startExpanded;
		// Applied in Awake so the rows start in the configured state.
		Apply();
	}

	/// <summary>
	/// Subscribed only while enabled, so a disabled fold doesn't react to locale changes.
	/// </summary>
	private void OnEnable() { LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged; }
	private void OnDisable() { LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged; }
	/// <summary>
	/// Reapplies the title so localized text follows the new locale.
	/// </summary>
	private void OnLocaleChanged(Locale locale) { Apply(); }

	private void Toggle()
	{
		_expanded = !_expanded;
		Apply();
	}

	private void Apply()
	{
		FoldView.ApplyRows(_rows, _expanded);
		FoldView.ApplyTitle(_label, _titleKey, _title, _expanded, _arrow == null);
		FoldView.ApplyArrow(_arrow, _expanded);
	}
}
