using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A two-state (On/Off) control that reads and writes one bool through a toggle — the same Toggle contract
// the rest of the editor's property widgets use, so the owning panel reads it with plain isOn. The active
// segment carries the cool blue that the selection/mode highlights use, the inactive one stays flat.
public class UiSegmentedBool : MonoBehaviour
{
    [SerializeField]
    Toggle _target;

    [SerializeField]
    Button _onButton;

    [SerializeField]
    Image _onBg;

    [SerializeField]
    TMP_Text _onLabel;

    [SerializeField]
    Button _offButton;

    [SerializeField]
    Image _offBg;

    [SerializeField]
    TMP_Text _offLabel;

    void OnEnable()
    {
        if (_onButton != null) _onButton.onClick.AddListener(SetOn);
        if (_offButton != null) _offButton.onClick.AddListener(SetOff);
        if (_target != null) _target.onValueChanged.AddListener(OnChanged);

        // The toggle listener fires only on changes, so the initial state is painted here.
        Repaint();
    }

    void OnDisable()
    {
        if (_onButton != null) _onButton.onClick.RemoveListener(SetOn);
        if (_offButton != null) _offButton.onClick.RemoveListener(SetOff);
        if (_target != null) _target.onValueChanged.RemoveListener(OnChanged);
    }

    void SetOn()
    {
        // When the value changes, OnChanged already repaints. This Repaint covers a click on the
        // segment that is already active and a missing toggle.
        if (_target != null) _target.isOn = true;

        Repaint();
    }

    void SetOff()
    {
        if (_target != null) _target.isOn = false;

        Repaint();
    }

    void OnChanged(bool _) => Repaint();

    void Repaint()
    {
        // Without a toggle the control shows Off.
        var on = _target != null && _target.isOn;

        // Exactly one segment gets the active colours. The labels invert with their backgrounds.
        if (_onBg != null) _onBg.color = on ? EditorUiPalette.SegmentActiveBg : EditorUiPalette.ButtonBg;
        if (_offBg != null) _offBg.color = on ? EditorUiPalette.ButtonBg : EditorUiPalette.SegmentActiveBg;

        if (_onLabel != null) _onLabel.color = on ? Color.white : EditorUiPalette.TextSecondary;
        if (_offLabel != null) _offLabel.color = on ? EditorUiPalette.TextSecondary : Color.white;
    }
}
