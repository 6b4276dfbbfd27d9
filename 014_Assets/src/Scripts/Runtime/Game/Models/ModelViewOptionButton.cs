/*
 * Drives the look of one option button. The background sprite and colour, the label colour and the
 * outline switch between a normal set and a selected set on Awake, on OnEnable and whenever the
 * selected flag changes. Missing references are looked up on the same GameObject or its children
 * before each refresh. The Button's own transition can be turned off so it doesn't override these
 * colours. SetThumb and SetLabel adjust the label and an optional thumbnail.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModelViewOptionButton : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private Image _background;
    [SerializeField] private TMP_Text _label;
    [SerializeField] private Outline _outline;
    [SerializeField] private RawImage _thumb;

    [SerializeField] private Sprite _normalSprite;
    [SerializeField] private Sprite _selectedSprite;

    [SerializeField] private Color _normalBackground = Color.black;
    [SerializeField] private Color _selectedBackground = new Color(0.9529412f, 0.9607843f, 0.3137255f, 1f);

    [SerializeField] private Color _normalText = Color.white;
    [SerializeField] private Color _selectedText = Color.black;

    [SerializeField] private Color _normalOutline = Color.white;
    [SerializeField] private Color _selectedOutline =
        new Color(0.9529412f, 0.9607843f, 0.3137255f, 1f);

    [SerializeField] private bool _hideOutlineWhenNormal;
    [SerializeField] private bool _disableButtonTransition = true;

    private bool _selected;

    /// <summary>
    /// While the field is unassigned, every access falls back to a GetComponent lookup.
    /// </summary>
    public Button Button => _button != null ? _button : GetComponent<Button>();

    private void Awake()
    {
        EnsureReferences();
        ApplyButtonTransitionMode();
        RefreshVisuals();
    }

    private void OnEnable()
    {
        EnsureReferences();
        ApplyButtonTransitionMode();
        RefreshVisuals();
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, which fills the fields
    /// from this GameObject and its children.
    /// </summary>
    private void Reset()
    {
        _button = GetComponent<Button>();
        _background = GetComponent<Image>();
        _label = GetComponentInChildren<TMP_Text>(true);
        _outline = GetComponent<Outline>();
    }
    public void SetLabel(string value)
    {
        if (_label == null)
            _label = GetComponentInChildren<TMP_Text>(true);
        if (_label != null)
            _label.text = value ?? "";
    }

    // Shows a small preview thumbnail at the left of this button, and indents the label so it
    // doesn't overlap. When tex is null it shows a placeholder colour block instead.
    public void SetThumb(Texture tex, Color fallback, bool show)
    {
        if (_thumb == null)
            return;

        _thumb.gameObject.SetActive(show);
        if (!show)
            return;

        _thumb.texture = tex;
        _thumb.color = tex != null ? Color.white : fallback;

        // Indent the label past the thumbnail (thumb width ~40 + a little padding).
        if (_label == null)
            _label = GetComponentInChildren<TMP_Text>(true);
        if (_label != null)
            _label.margin = new Vector4(46f, 0f, 0f, 0f); // left inset
    }

    /// <summary>
    /// Returns early when the state is unchanged, so calling it with false before any selection
    /// does nothing; Awake and OnEnable have already drawn the normal state.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if (_selected == selected)
            return;

        _selected = selected;
        EnsureReferences();
        ApplyButtonTransitionMode();
        RefreshVisuals();
    }

    private void EnsureReferences()
    {
        if (_button == null)
            _button = GetComponent<Button>();

        if (_background == null)
            _background = GetComponent<Image>();

        if (_label == null)
            _label = GetComponentInChildren<TMP_Text>(true);

        if (_outline == null)
            _outline = GetComponent<Outline>();

        // The first time references are ensured, the background Image's current sprite is captured
        // as the normal sprite, so RefreshVisuals can restore it after a selected sprite was
        // shown.
        if (_normalSprite == null && _background != null)
            _normalSprite = _background.sprite;
    }

    private void ApplyButtonTransitionMode()
    {
        // When the flag is off, the transition is left as configured, not restored.
        if (!_disableButtonTransition || _button == null)
            return;

        _button.transition = Selectable.Transition.None;
    }

    private void RefreshVisuals()
    {
        if (_background != null)
        {
            // If no selected sprite is assigned, the current sprite stays in place and only the
            // colour changes.
            var targetSprite = _selected ? _selectedSprite : _normalSprite;
            if (targetSprite != null)
                _background.sprite = targetSprite;

            _background.color = _selected ? _selectedBackground : _normalBackground;
        }

        if (_label != null)
            _label.color = _selected ? _selectedText : _normalText;

        if (_outline != null)
        {
            _outline.effectColor = _selected ? _selectedOutline : _normalOutline;
            // The outline stays on in the normal state unless _hideOutlineWhenNormal is set.
            _outline.enabled = _selected || !_hideOutlineWhenNormal;
        }
    }


    public void SetInteractable(bool interactable)
    {
        var btn = Button;
        if (btn == null || btn.interactable == interactable)
            return;
        btn.interactable = interactable;
        RefreshVisuals();
    }
}
