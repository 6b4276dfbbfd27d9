/*
 * Tracks which of three viewer shell states is active and applies it. The compact shell object is
 * shown only in Compact, StateChanged listeners are notified, and the pause menu is hidden for
 * Compact, shown for Full and left alone for Default. _initialState is applied on every enable,
 * and holding V and B together toggles between Compact and Full.
 */
using System;
using UnityEngine;

/// <summary>
/// State for the viewer shell: Default / Full / Compact (the lightweight compact shell,
/// toggled with V+B).
/// </summary>
public class ViewerShellMode : MonoBehaviour, IUiModeSwitch
{
    public enum State { Default, Full, Compact }

    public bool NanoActive => false;

    public event Action<State> StateChanged;

    [SerializeField] ModelSceneMenuController _menu;
    [SerializeField] GameObject _compactShell;
    [Tooltip("State this viewer opens in. Set by the launch flow; the inspector value is the fallback.")]
    [SerializeField] State _initialState;

    State _state;
    /// <summary>
    /// Last frame's combo state, so the toggle fires only on the frame both keys become held;
    /// typing in a field suppresses it.
    /// </summary>
    bool _comboWasDown;

    void OnEnable()
    {
        if (_menu == null) _menu = EditorServices.Get<ModelSceneMenuController>();
        Apply(_initialState);
    }

    public void SetInitialState(State s)
    {
        _initialState = s;
        // While inactive, the state is only stored and is applied on the next OnEnable.
        if (isActiveAndEnabled) Apply(s);
    }

    public bool IsCompact => _state == State.Compact;
    public void SetCompact(bool compact) => Apply(compact ? State.Compact : State.Full);
    /// <summary>
    /// From Default this goes to Compact.
    /// </summary>
    public void ToggleCompact() => Apply(_state == State.Compact ? State.Full : State.Compact);

    void Update()
    {
        // V+B toggles compact.
        bool comboDown = Input.GetKey(KeyCode.V) && Input.GetKey(KeyCode.B);
        if (comboDown && !_comboWasDown && !PointerRouter.TypingInField()) ToggleCompact();
        _comboWasDown = comboDown;
    }

    void Apply(State s)
    {
        _state = s;
        if (_compactShell != null) _compactShell.SetActive(s == State.Compact);
        StateChanged?.Invoke(s);
        if (_menu == null) return;
        if (s == State.Compact) _menu.HidePauseMenuImmediate();
        else if (s == State.Full) _menu.ShowPauseMenuImmediate();
    }
}
