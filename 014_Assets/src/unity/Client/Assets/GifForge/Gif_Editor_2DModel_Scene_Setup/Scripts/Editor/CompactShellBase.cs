using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The compact window's shared shape: the bottom-left tool buttons with their panels, the colour
/// swatches and the armed-reset flow. Each face supplies only its services, its own action buttons,
/// and its Reset action.
/// </summary>
public abstract class CompactShellBase : MonoBehaviour
{
    /// <summary>
    /// Only one tool panel is open at a time, and None means all are closed.
    /// </summary>
    protected enum Tool { None, Background, Pan, Light }

    [Header("Tool buttons (bottom-left)")]
    [SerializeField] private Button _backgroundButton;
    [SerializeField] private Button _panButton;
    [SerializeField] private Button _lightButton;

    [Header("Tool panels")]
    [SerializeField] private GameObject _backgroundPanel;
    [SerializeField] private GameObject _panPanel;
    [SerializeField] private GameObject _lightPanel;

    [Header("Colour swatches — wire whichever child part should carry the colour")]
    [SerializeField] private Graphic _backgroundSwatch;
    [SerializeField] private Graphic _lightSwatch;

    [Header("Reset")]
    [SerializeField] private Button _resetButton;
    [SerializeField] private GameObject _resetConfirmBar;
    [SerializeField, Min(1f)] private float _resetArmSeconds = 5f;

    [Header("Active-tool tint")]
    [SerializeField] private Color _toolNormal = Color.white;
    [SerializeField] private Color _toolActive = new Color(0.55f, 0.55f, 0.55f, 1f);
    [Tooltip("Shown on a tool button that is currently unavailable (e.g. Pan with no model in the scene).")]
    [SerializeField] private Color _toolDisabled = new Color(1f, 1f, 1f, 0.35f);

    private Tool _tool;
    private bool _resetArmed;
    private float _resetArmedAt;

    /// <summary>Resolve the services this face drives (editor, scene, session, …).</summary>
    protected abstract void ResolveServices();

    /// <summary>Hook the face's OWN buttons (save, export, …).</summary>
    protected abstract void HookActions();

    protected abstract void UnhookActions();

    /// <summary>The face's Reset action — shared confirm flow, face-specific meaning.</summary>
    protected abstract void DoReset();

    protected GameObject BackgroundPanel => _backgroundPanel;
    protected GameObject LightPanel => _lightPanel;

    protected virtual void OnEnable()
    {
        // Services are resolved first, so HookActions and SyncInitialSwatches can use them.
        ResolveServices();
        Hook(_backgroundButton, () => Toggle(Tool.Background));
        Hook(_panButton, () => Toggle(Tool.Pan));
        Hook(_lightButton, () => Toggle(Tool.Light));
        Hook(_resetButton, OnResetClicked);
        HookActions();
        // Every enable starts with all panels closed and the reset disarmed, whatever was open
        // when last disabled.
        SetTool(Tool.None);
        DisarmReset();
        SyncInitialSwatches();
    }

    protected virtual void OnDisable()
    {
        // Release every button hooked in OnEnable.
        Unhook(_backgroundButton);
        Unhook(_panButton);
        Unhook(_lightButton);
        Unhook(_resetButton);
        UnhookActions();
    }

    protected virtual void Update()
    {
        // Unscaled time keeps the window running while timeScale is 0. Armed at 10.0 with 5
        // seconds, it disarms on the first frame after 15.0.
        if (_resetArmed && Time.unscaledTime - _resetArmedAt > _resetArmSeconds) DisarmReset();
    }

    /// <summary>Face hook: paint the swatches from the scene's initial colours.</summary>
    protected virtual void SyncInitialSwatches() { }

    protected static void Hook(Button b, UnityAction a)
    {
        if (b == null) return;
        // Clearing first means repeated enables never stack duplicate handlers. It also drops any
        // runtime listener other code added to the same button.
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(a);
    }

    protected static void Unhook(Button b)
    {
        // Also removes runtime listeners added by anything other than Hook.
        if (b != null) b.onClick.RemoveAllListeners();
    }

    /// <summary>Closes whichever tool panel is open.</summary>
    protected void SetToolNone() => SetTool(Tool.None);

    /// <summary>Refreshes both colour panels from the scene's live colours.</summary>
    protected void RefreshPanels()
    {
        CompactBackgroundPanel bg = _backgroundPanel != null ? _backgroundPanel.GetComponent<CompactBackgroundPanel>() : null;
        if (bg != null) bg.SyncFromScene();
        CompactLightPanel lp = _lightPanel != null ? _lightPanel.GetComponent<CompactLightPanel>() : null;
        if (lp != null) lp.SyncFromScene();
    }

    /// <summary>Repaint the colour swatches with the current colours.</summary>
    public void SetBackgroundSwatch(Color c) { if (_backgroundSwatch != null) _backgroundSwatch.color = c; }
    public void SetLightSwatch(Color c) { if (_lightSwatch != null) _lightSwatch.color = c; }

    private void Toggle(Tool t)
    {
        // Switching tools cancels a pending reset, so a later Reset tap needs confirming again.
        DisarmReset();
        // Tapping the open tool's button closes its panel.
        SetTool(_tool == t ? Tool.None : t);
    }

    private void SetTool(Tool t)
    {
        _tool = t;
        if (_backgroundPanel != null) _backgroundPanel.SetActive(t == Tool.Background);
        if (_panPanel != null) _panPanel.SetActive(t == Tool.Pan);
        if (_lightPanel != null) _lightPanel.SetActive(t == Tool.Light);
        Tint(_backgroundButton, t == Tool.Background);
        Tint(_panButton, t == Tool.Pan);
        Tint(_lightButton, t == Tool.Light);
    }

    private void Tint(Button b, bool active)
    {
        if (b == null) return;
        Graphic g = b.targetGraphic != null ? b.targetGraphic : b.GetComponent<Graphic>();
        if (g == null) return;
        // The disabled tint wins over the active tint.
        g.color = !b.interactable ? _toolDisabled : active ? _toolActive : _toolNormal;
    }

    /// <summary>Gate the Pan tool: a disabled tool is dark-tinted and ignores taps; losing
    /// availability while active closes the open panel rather than showing an empty one.</summary>
    protected void SetPanInteractable(bool on)
    {
        // Nothing is done when availability is unchanged, so repeated calls do not re-tint or
        // close the panel.
        if (_panButton == null || _panButton.interactable == on) return;
        _panButton.interactable = on;
        // A panel whose tool became unavailable is closed. Otherwise only this button's tint is
        // updated.
        if (!on && _tool == Tool.Pan) SetTool(Tool.None);
        else Tint(_panButton, _tool == Tool.Pan);
    }

    /// <summary>Gate the two colour tools: a disabled tool is dark-tinted and ignores taps;
    /// losing availability while active closes the open panel.</summary>
    protected void SetColourToolsInteractable(bool on)
    {
        SetToolButtonInteractable(_backgroundButton, on, Tool.Background);
        SetToolButtonInteractable(_lightButton, on, Tool.Light);
    }

    private void SetToolButtonInteractable(Button b, bool on, Tool owned)
    {
        if (b == null || b.interactable == on) return;
        b.interactable = on;
        if (!on && _tool == owned) SetTool(Tool.None);
        else Tint(b, _tool == owned);
    }

    // Reset must not vaporise a carefully tuned view on one stray tap — first tap arms, second
    // within the window performs it.
    protected void OnResetClicked()
    {
        // The first tap only arms the reset and shows the confirm bar. A second tap within
        // _resetArmSeconds performs it.
        if (!_resetArmed) { _resetArmed = true; _resetArmedAt = Time.unscaledTime; if (_resetConfirmBar != null) _resetConfirmBar.SetActive(true); return; }
        // Disarming before DoReset hides the bar, so the next tap arms again instead of resetting
        // twice.
        DisarmReset();
        DoReset();
    }

    protected void DisarmReset()
    {
        _resetArmed = false;
        if (_resetConfirmBar != null) _resetConfirmBar.SetActive(false);
    }
}
