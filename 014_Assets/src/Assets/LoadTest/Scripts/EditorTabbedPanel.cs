using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tab strip over the side-panel column: exactly one subpanel visible at a time, the
/// active tab tinted with the panel tone, the rest with the raised tone. Bodies are
/// plain child objects so their anchor layout inside the shared panel is untouched.
/// </summary>
public class EditorTabbedPanel : MonoBehaviour
{
    [System.Serializable]
    public class Tab
    {
        public Button Button;
        public Image Background;
        public TMP_Text Label;
        public GameObject Body;
    }

    [SerializeField] private Tab[] _tabs;
    [SerializeField] private int _startIndex = 1;

    private int _current = -1;

    private void OnEnable()
    {
        if (_tabs == null || _tabs.Length == 0) return;

        for (int i = 0; i < _tabs.Length; i++)
        {
            // A per-iteration copy. A lambda capturing the loop variable i would see its final
            // value.
            int captured = i;
            if (_tabs[i].Button != null)
                _tabs[i].Button.onClick.AddListener(() => Select(captured));
        }

        // Re-enabling restores the last shown tab. The first time, the start index is clamped into
        // range; the default of 1 opens the second tab.
        Select(_current >= 0 ? _current : Mathf.Clamp(_startIndex, 0, _tabs.Length - 1));
    }

    private void OnDisable()
    {
        for (int i = 0; i < _tabs.Length; i++)
        {
            // RemoveAllListeners clears every runtime listener on the button, not only those added
            // here.
            if (_tabs[i].Button != null) _tabs[i].Button.onClick.RemoveAllListeners();
        }
    }

    public void Select(int index)
    {
        // Out-of-range indices are ignored and the current tab stays.
        if (_tabs == null || index < 0 || index >= _tabs.Length) return;
        _current = index;

        for (int i = 0; i < _tabs.Length; i++)
        {
            bool active = i == index;

            var tab = _tabs[i];
            // Toggles only on change, avoiding redundant enable and disable callbacks.
            if (tab.Body != null && tab.Body.activeSelf != active) tab.Body.SetActive(active);
            if (tab.Background != null)
                tab.Background.color = active ? EditorUiPalette.PanelBg : EditorUiPalette.RaisedBg;
            if (tab.Label != null)
                tab.Label.color = active ? Color.white : EditorUiPalette.TextSecondary;
        }
    }
}
