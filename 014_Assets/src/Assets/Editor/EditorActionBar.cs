using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The editor's ACTION button row: Primitives, Lights, Assets and Projects.
/// <para>
/// The row shows four CATEGORY buttons; a click opens that category's popover. An invisible
/// catcher closes the panel on any click outside it. Opening one category closes the others —
/// one panel at a time.
/// </para>
/// </summary>
public class EditorActionBar : MonoBehaviour
{
    // ---- Category buttons ----
    [SerializeField] private Button _primitivesButton;
    [SerializeField] private Button _lightsButton;
    [SerializeField] private Button _assetsButton;
    [SerializeField] private Button _projectsButton;

    // ---- Popover panels (grids of persistent-call cells) ----
    [SerializeField] private GameObject _primitivesPopover;
    [SerializeField] private GameObject _lightsPopover;
    [SerializeField] private GameObject _assetsPopover;
    [SerializeField] private GameObject _projectsPopover;

    // ---- Outside-click dismiss catcher ----
    [SerializeField] private GameObject _dismissCatcher;
    [SerializeField] private Button _dismissButton;

    [Tooltip("Popover cell buttons — clicking any closes the popovers (their action is a persistent call).")]
    [SerializeField] private Button[] _closeOnClick;

    private Color _primitivesNormal;
    private Color _lightsNormal;
    private Color _assetsNormal;
    private Color _projectsNormal;

    private void OnEnable()
    {
        // Capture the buttons' normal colors so the open-state highlight can restore exactly.
        _primitivesNormal = NormalOf(_primitivesButton);
        _lightsNormal = NormalOf(_lightsButton);
        _assetsNormal = NormalOf(_assetsButton);
        _projectsNormal = NormalOf(_projectsButton);

        // Listeners are added on enable and removed on disable in pairs, so re-enabling never
        // double-subscribes. Method-group delegates compare equal, so RemoveListener finds them.
        Add(_primitivesButton, OnPrimitives);
        Add(_lightsButton, OnLights);
        Add(_assetsButton, OnAssets);
        Add(_projectsButton, OnProjects);
        Add(_dismissButton, CloseAll);
        if (_closeOnClick != null)
        {
            for (int i = 0; i < _closeOnClick.Length; i++)
            {
                Add(_closeOnClick[i], CloseAll);
            }
        }
        // Start with every popover and the catcher hidden and all buttons untinted.
        CloseAll();
    }

    private void OnDisable()
    {
        Remove(_primitivesButton, OnPrimitives);
        Remove(_lightsButton, OnLights);
        Remove(_assetsButton, OnAssets);
        Remove(_projectsButton, OnProjects);
        Remove(_dismissButton, CloseAll);
        if (_closeOnClick != null)
        {
            for (int i = 0; i < _closeOnClick.Length; i++)
            {
                Remove(_closeOnClick[i], CloseAll);
            }
        }
        // Closing on disable means re-enabling never shows a stale popover or captures a highlight
        // tint as a normal color.
        CloseAll();
    }

    private void OnPrimitives() { Toggle(_primitivesPopover, _primitivesButton, _primitivesNormal); }
    private void OnLights() { Toggle(_lightsPopover, _lightsButton, _lightsNormal); }
    private void OnAssets() { Toggle(_assetsPopover, _assetsButton, _assetsNormal); }
    private void OnProjects() { Toggle(_projectsPopover, _projectsButton, _projectsNormal); }

    private void Toggle(GameObject popover, Button button, Color normalClosed)
    {
        // Read before CloseAll hides it, so clicking an open category's button just closes it.
        bool wasOpen = popover != null && popover.activeSelf;
        CloseAll();
        if (wasOpen)
        {
            return;
        }
        if (popover != null)
        {
            popover.SetActive(true);
        }
        if (_dismissCatcher != null)
        {
            _dismissCatcher.SetActive(true);
        }
        // Applied after CloseAll has reset every tint, so only the open category is highlighted.
        SetTint(button, EditorUiPalette.BarHighlightBg);
    }

    /// <summary>Close all popovers — used by outside clicks and the cells.</summary>
    public void CloseAll()
    {
        if (_primitivesPopover != null) _primitivesPopover.SetActive(false);
        if (_lightsPopover != null) _lightsPopover.SetActive(false);
        if (_assetsPopover != null) _assetsPopover.SetActive(false);
        if (_projectsPopover != null) _projectsPopover.SetActive(false);
        if (_dismissCatcher != null) _dismissCatcher.SetActive(false);
        SetTint(_primitivesButton, _primitivesNormal);
        SetTint(_lightsButton, _lightsNormal);
        SetTint(_assetsButton, _assetsNormal);
        SetTint(_projectsButton, _projectsNormal);
    }

    private static Color NormalOf(Button b)
    {
        // A missing button falls back to white, and SetTint ignores it anyway.
        return b != null ? b.colors.normalColor : Color.white;
    }

    // Write the given color into both the normal and selected state slots.
    private static void SetTint(Button b, Color normal)
    {
        if (b == null)
        {
            return;
        }
        ColorBlock c = b.colors;
        c.normalColor = normal;
        // The selected slot is written too, because a clicked button stays selected and would
        // otherwise show selectedColor instead of the tint.
        c.selectedColor = normal;
        b.colors = c;
    }

    private static void Add(Button b, UnityEngine.Events.UnityAction a)
    {
        if (b != null) b.onClick.AddListener(a);
    }

    private static void Remove(Button b, UnityEngine.Events.UnityAction a)
    {
        if (b != null) b.onClick.RemoveListener(a);
    }
}
