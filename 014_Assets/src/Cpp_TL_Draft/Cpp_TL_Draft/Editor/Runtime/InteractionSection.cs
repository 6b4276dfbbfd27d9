/*
 * Inspector rows that show and edit the ClickAction on the primary selected model or prefab entry:
 * an enabled toggle, a cycle button, a dropdown and a text label. Bind stores the selected
 * GameObject, and RefreshUi pushes the component's state into the controls without raising their
 * events. Each change goes through InteractionEditCommand.Do so it becomes one undo step.
 * Switching the action on is routed through InteractionExclusivity, which may ask before turning
 * off another click kind on the same object. The handlers add a ClickAction if the bound object
 * has none.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Inspector rows for a click interaction added from the object context menu (ClickAction v1).
public class InteractionSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private Button _actionButton;
    [SerializeField] private TMP_Dropdown _actionDropdown;
    [SerializeField] private TMP_Text _actionLabel;
    [SerializeField] private Toggle _enabledToggle;

    /// <summary>
    /// Object set by Bind and cleared by Unbind; every handler returns early while it is null.
    /// </summary>
    private GameObject _current;
    /// <summary>
    /// Set while RefreshUi writes the toggle, so that OnEnabledToggled ignores that write.
    /// </summary>
    private bool _uiLock;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (_actionButton != null)
        {
            _actionButton.onClick.AddListener(OnCycle);
        }
        if (_actionDropdown != null)
        {
            _actionDropdown.ClearOptions();
            // Options are added in ActionNames order, so a dropdown index is the same number as
            // ClickAction.Action.
            _actionDropdown.AddOptions(new List<string>(ClickAction.ActionNames));
            _actionDropdown.onValueChanged.AddListener(OnActionPicked);
        }
        if (_enabledToggle != null)
        {
            _enabledToggle.onValueChanged.AddListener(OnEnabledToggled);
        }
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null)
        {
            return false;
        }
        SceneObject obj = _editor.Document.FindObject(ctx.Primary);
        if (!(obj is ModelEntry) && !(obj is PrefabEntry))
        {
            return false;
        }
        // The section only shows when the object already carries a ClickAction, even though the
        // handlers can add one.
        return ctx.Primary.GetComponent<ClickAction>() != null;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
        RefreshUi();
    }

    public override void Unbind()
    {
        _current = null;
    }

    private void OnEnabledToggled(bool on)
    {
        if (_uiLock || _current == null)
        {
            return;
        }
        ClickAction act = _current.GetComponent<ClickAction>();
        if (act == null)
        {
            act = _current.AddComponent<ClickAction>();
        }
        // Switching on is handed to InteractionExclusivity, with RefreshAll as its completion
        // callback; switching off needs no check and is recorded directly.
        if (on)
        {
            InteractionExclusivity.RequestEnable(act, RefreshAll);
            return;
        }
        InteractionEditCommand.Do(_editor, act, () => act.enabled = false);
        RefreshAll();
    }

    // The tick must reflect an actual flip (or a refused one), so redraw both the rows
    // and the grid's per-object icon.
    private void RefreshAll()
    {
        RefreshUi();
        InspectorPanel ip = EditorServices.Get<InspectorPanel>();
        if (ip != null)
        {
            ip.RequestRefresh();
        }
    }

    private void OnCycle()
    {
        if (_current == null)
        {
            return;
        }
        ClickAction act = _current.GetComponent<ClickAction>();
        if (act == null)
        {
            act = _current.AddComponent<ClickAction>();
        }
        // Steps to the next action and wraps: with three names, Action 2 gives (2 + 1) % 3 = 0,
        // the first name.
        OnActionPicked((act.Action + 1) % ClickAction.ActionNames.Length);
    }

    private void OnActionPicked(int index)
    {
        if (_current == null)
        {
            return;
        }
        ClickAction act = _current.GetComponent<ClickAction>();
        if (act == null)
        {
            act = _current.AddComponent<ClickAction>();
        }
        // The clamp keeps any incoming index inside the name list before it is written, so Action
        // stays a valid index.
        InteractionEditCommand.Do(_editor, act, () => act.Action = Mathf.Clamp(index, 0, ClickAction.ActionNames.Length - 1));
        RefreshUi();
    }

    private void RefreshUi()
    {
        ClickAction act = _current != null ? _current.GetComponent<ClickAction>() : null;
        // With no component, the controls show action 0 and an unticked toggle.
        int idx = act != null ? act.Action : 0;
        _uiLock = true;
        if (_enabledToggle != null)
        {
            _enabledToggle.SetIsOnWithoutNotify(act != null && act.enabled);
        }
        _uiLock = false;
        if (_actionLabel != null)
        {
            string[] names = ClickAction.ActionNames;
            _actionLabel.text = names[Mathf.Clamp(idx, 0, names.Length - 1)];
        }
        if (_actionDropdown != null)
        {
            _actionDropdown.SetValueWithoutNotify(Mathf.Clamp(idx, 0, ClickAction.ActionNames.Length - 1));
        }
    }
}
