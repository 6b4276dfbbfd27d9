using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selects the MODE slider's knob from <see cref="EditorMode"/> so the control can never show
/// one mode while the editor runs the other.
/// </summary>
[RequireComponent(typeof(UiSlidingSwitch))]
public class EditorModeSwitchSync : MonoBehaviour
{
    private const int NanoIndex  = 0;
    private const int UltraIndex = 1;

    private UiSlidingSwitch _switch;

    private void OnEnable()
    {
        _switch = GetComponent<UiSlidingSwitch>();
        EditorMode.Changed += OnModeChanged;
        // Snaps to the current mode without animation on enable. Later mode changes animate.
        Sync(animate: false);
    }

    private void OnDisable() => EditorMode.Changed -= OnModeChanged;

    private void OnModeChanged() => Sync(animate: true);

    private void Sync(bool animate)
    {
        if (_switch == null) return;
        // Compact mode maps to the Nano knob (0); any other mode maps to Ultra (1).
        _switch.Select(EditorMode.IsCompact ? NanoIndex : UltraIndex, animate);
    }
}
