using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wires the workspace bar's Projects button to show/hide the floating workspace panel.
/// The backdrop closes the popover.
/// </summary>
public class ProjectsPopoverToggle : MonoBehaviour
{
    [SerializeField] private GameObject _popover;
    [SerializeField] private Button _button;
    [SerializeField] private Button _backdrop;

    void Awake()
    {
        // Falls back to a Button on this same object.
        if (_button == null) _button = GetComponent<Button>();
        if (_button != null) _button.onClick.AddListener(Toggle);
        if (_backdrop != null) _backdrop.onClick.AddListener(Close);
        // The popover always starts hidden; the button toggles it, while the backdrop only closes
        // it.
        if (_popover != null) _popover.SetActive(false);
    }

    void Toggle() { if (_popover != null) _popover.SetActive(!_popover.activeSelf); }
    void Close() { if (_popover != null) _popover.SetActive(false); }
}
