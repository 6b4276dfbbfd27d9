/*
 * Folds a panel's body in and out from a header button, either on its own or under an accordion
 * that keeps at most one registered panel expanded. A standalone panel flips its own flag and
 * reapplies body and title. A panel with an accordion forwards header clicks, and the accordion
 * calls SetExpanded on every registered panel. The title is reapplied on each locale change while
 * the panel is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Foldable panel: header button + toggleable body GameObject. Drag both fields in
/// the inspector. When an accordion is assigned, it decides which panel is expanded;
/// the title is refreshed when the locale changes.
/// </summary>
public class CollapsiblePanel : MonoBehaviour
{
    [SerializeField] private Button _header;
    [SerializeField] private GameObject _body;
    [SerializeField] private TMP_Text _label;
    [SerializeField] private string _title;
    [SerializeField] private string _titleKey;
    [SerializeField] private bool _startExpanded = true;
    [SerializeField] private CollapsiblePanelAccordion _accordion;

    /// <summary>
    /// With an accordion this stays false until the accordion's Start or Register calls
    /// SetExpanded.
    /// </summary>
    private bool _expanded;

    public bool IsExpanded => _expanded;

    private void Awake()
    {
        if (_header != null) _header.onClick.AddListener(OnHeaderClicked);
        // With an accordion, _startExpanded is ignored here because the accordion picks the
        // expanded panel.
        if (_accordion != null)
        {
            _accordion.Register(this);
        }
        else
        {
            _expanded = _startExpanded;
            Apply();
        }
    }

    private void OnHeaderClicked()
    {
        if (_accordion != null)
        {
            _accordion.HeaderClicked(this);
            return;
        }

        _expanded = !_expanded;
        Apply();
    }

    public void SetExpanded(bool expanded)
    {
        _expanded = expanded;
        Apply();
    }

    private void OnEnable()
    {
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(UnityEngine.Localization.Locale _) => Apply();

    void Apply()
    {
        FoldView.ApplyBody(_body, _expanded);
        FoldView.ApplyTitle(_label, _titleKey, _title, _expanded, true);
    }
}

public class CollapsiblePanelAccordion : MonoBehaviour
{
    [SerializeField] private CollapsiblePanel _default;

    private readonly System.Collections.Generic.List<CollapsiblePanel> _panels = new System.Collections.Generic.List<CollapsiblePanel>();
    /// <summary>
    /// Set in Start, so panels that register after it are synced at once instead of waiting.
    /// </summary>
    private bool _started;

    public void Register(CollapsiblePanel panel)
    {
        if (panel != null && !_panels.Contains(panel)) _panels.Add(panel);
        if (_started) ExpandOnly(_default);
    }

    private void Start()
    {
        _started = true;
        ExpandOnly(_default);
    }

    public void HeaderClicked(CollapsiblePanel panel)
    {
        // Clicking the open panel falls back to the default, so clicking the default itself leaves
        // it open.
        if (panel != null && panel.IsExpanded)
        {
            ExpandOnly(_default);
            return;
        }

        ExpandOnly(panel);
    }

    private void ExpandOnly(CollapsiblePanel target)
    {
        // A null target, for example an unassigned _default, collapses every panel.
        for (int i = 0; i < _panels.Count; i++)
            if (_panels[i] != null)
                _panels[i].SetExpanded(_panels[i] == target);
    }
}
