/*
 * Shows or hides a joystick panel and keeps a flag in step with it. The panel starts hidden in
 * Awake. ForceActivateIfMobile shows it only on mobile platforms, and ForceDeactivate hides it.
 */
using UnityEngine;

/// <summary>
/// Компонент для отображения и скрытия мобильного джойстика
/// </summary>
public class JoystickActivator : MonoBehaviour
{
    // Панель джойстика
    [SerializeField] private GameObject _joystickPanel;

    // Флаг состояния
    private bool _isJoystickActive = false;

    public void ForceDeactivate()
    {
        _isJoystickActive = false;
        // With no panel assigned, only the flag changes.
        if (_joystickPanel)
        {
            _joystickPanel.SetActive(false);
        }
    }

    public void ForceActivateIfMobile()
    {
        _isJoystickActive = Application.isMobilePlatform;
        if (_joystickPanel)
        {
            _joystickPanel.SetActive(_isJoystickActive);
        }
    }

    private void Awake()
    {
        _isJoystickActive = false;
        if (_joystickPanel)
        {
            _joystickPanel.SetActive(false);
        }
    }
}
