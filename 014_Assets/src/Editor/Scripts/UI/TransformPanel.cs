using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The transform inspector panel: nine number fields (Position XYZ, Rotation XYZ, Scale XYZ)
/// showing only the common values of the selection — "-" when the selection disagrees — plus the
/// uniform-scale lock toggle. Every committed edit writes through <see cref="TransformInspector"/>,
/// which applies it to each selected object (undoable). The panel root hides while nothing is
/// selected.
/// </summary>
public class TransformPanel : MonoBehaviour
{
    [SerializeField] private TransformInspector _inspector;
    [SerializeField] private GameObject _panelRoot;

    [SerializeField] private TMP_InputField _posX;
    [SerializeField] private TMP_InputField _posY;
    [SerializeField] private TMP_InputField _posZ;

    [SerializeField] private TMP_InputField _rotX;
    [SerializeField] private TMP_InputField _rotY;
    [SerializeField] private TMP_InputField _rotZ;

    [SerializeField] private TMP_InputField _scaleX;
    [SerializeField] private TMP_InputField _scaleY;
    [SerializeField] private TMP_InputField _scaleZ;

    [SerializeField] private Toggle _uniformScaleToggle;
    [SerializeField] private TMP_Text _uniformScaleLabel;

    /// <summary>The lock icon next to the Uniform Scale label (locked sprite = On, unlocked = Off).</summary>
    [SerializeField] private UnityEngine.UI.Image _uniformScaleIcon;
    [SerializeField] private Sprite _lockedSprite;
    [SerializeField] private Sprite _unlockedSprite;

    /// <summary>The rendering for a multi-value (mixed) field.</summary>
    private const string Mixed = "-";

    // The last value each field displayed, whether that display was the mixed state, and whether
    // the field was focused last frame.
    private readonly float?[] _shownValue = new float?[9];
    private readonly bool[] _shownMixed = new bool[9];
    private readonly bool[] _wasFocused = new bool[9];

    private bool _hooked;
    private bool _wasVisible;

    private void OnEnable()
    {
        if (_inspector == null) _inspector = EditorServices.Get<TransformInspector>();
        // _hooked stops listeners piling up on re-enable, since nothing is removed in OnDisable.
        if (_inspector == null || _hooked) return;
        _hooked = true;

        Hook(_posX, v => _inspector.SetPosX(v));
        Hook(_posY, v => _inspector.SetPosY(v));
        Hook(_posZ, v => _inspector.SetPosZ(v));
        Hook(_rotX, v => _inspector.SetRotX(v));
        Hook(_rotY, v => _inspector.SetRotY(v));
        Hook(_rotZ, v => _inspector.SetRotZ(v));
        Hook(_scaleX, v => _inspector.SetScaleX(v));
        Hook(_scaleY, v => _inspector.SetScaleY(v));
        Hook(_scaleZ, v => _inspector.SetScaleZ(v));

        if (_uniformScaleToggle != null)
        {
            // Set without notify so the initial sync doesn't fire OnUniformScaleChanged.
            _uniformScaleToggle.SetIsOnWithoutNotify(_inspector.UniformScale);
            _uniformScaleToggle.onValueChanged.AddListener(OnUniformScaleChanged);
            ApplyUniformScaleLabel(_inspector.UniformScale);
        }
    }

    private void OnUniformScaleChanged(bool on)
    {
        if (_inspector != null) _inspector.UniformScale = on;
        ApplyUniformScaleLabel(on);
    }

    // Apply the displayed state — glyph text and sprite — for the given uniform-scale setting.
    private void ApplyUniformScaleLabel(bool on)
    {
        if (_uniformScaleLabel != null) _uniformScaleLabel.text = on ? "🔒" : "🔓";
        if (_uniformScaleIcon != null && _lockedSprite != null && _unlockedSprite != null)
            _uniformScaleIcon.sprite = on ? _lockedSprite : _unlockedSprite;
    }

    private static void Hook(TMP_InputField field, Action<float> set)
    {
        if (field == null) return;
        field.contentType = TMP_InputField.ContentType.DecimalNumber;
        // Filtered as typed: only digits, one leading '-' and one decimal separator.
        field.onValidateInput = ValidateDecimalChar;
        // A mixed value's "-" is a display placeholder, not a typed value — wipe it on focus so
        // the first digit starts a fresh number.
        field.onSelect.AddListener(s =>
        {
            if (field.text == Mixed) field.SetTextWithoutNotify(string.Empty);
        });
        field.onEndEdit.AddListener(s =>
        {
            // Empty or unparsable text writes nothing. The field is reset from the real value on
            // the next frame, because Show sees the edit ended.
            if (TryParseSigned(s, out float v))
                set(v);
        });
    }

    private void Update()
    {
        bool visible = _inspector != null && _inspector.HasSelection;
        if (_panelRoot != null && _panelRoot.activeSelf != visible) _panelRoot.SetActive(visible);
        if (!visible) { _wasVisible = false; return; }
        // Becoming visible again forces every field to refresh, so values from a previous
        // selection don't linger.
        bool force = !_wasVisible;
        _wasVisible = true;

        Show(0, _posX, _inspector.PosX(), force);
        Show(1, _posY, _inspector.PosY(), force);
        Show(2, _posZ, _inspector.PosZ(), force);
        Show(3, _rotX, _inspector.RotX(), force);
        Show(4, _rotY, _inspector.RotY(), force);
        Show(5, _rotZ, _inspector.RotZ(), force);
        Show(6, _scaleX, _inspector.ScaleX(), force);
        Show(7, _scaleY, _inspector.ScaleY(), force);
        Show(8, _scaleZ, _inspector.ScaleZ(), force);
    }

    // Per-field: a focused field never writes back over the user's in-progress typing; after an
    // edit ends, or when the shown value changed, the field is refreshed.
    private void Show(int i, TMP_InputField field, float? v, bool force)
    {
        if (field == null) return;
        if (field.isFocused) { _wasFocused[i] = true; return; }

        // An ended edit always refreshes, replacing rejected or unnormalised text with the actual
        // value.
        bool endedEdit = _wasFocused[i];
        _wasFocused[i] = false;
        bool mixed = v == null;

        // Exact float comparison: any change in the common value rewrites the field.
        bool changed = mixed != _shownMixed[i] || (!mixed && v != _shownValue[i]);
        if (!force && !endedEdit && !changed) return;

        _shownValue[i] = v;
        _shownMixed[i] = mixed;
        // Example: 1.23456 shows as "1.235" and 2 as "2". The invariant culture always uses '.'.
        field.SetTextWithoutNotify(v != null ? v.Value.ToString("0.###", CultureInfo.InvariantCulture) : Mixed);
    }

    // One char at a time: digits, a '-' only at position 0 and only once, and a single decimal
    // separator (',' is entered as '.'). Any other char is refused.
    private static char ValidateDecimalChar(string text, int charIndex, char addedChar)
    {
        if (addedChar >= '0' && addedChar <= '9') return addedChar;
        if (addedChar == '-' && charIndex == 0)
            return (string.IsNullOrEmpty(text) || !text.Contains("-")) ? addedChar : '\0';
        if (addedChar == '.' || addedChar == ',')
            return (string.IsNullOrEmpty(text) || (!text.Contains(".") && !text.Contains(","))) ? '.' : '\0';
        return '\0';
    }

    private static bool TryParseSigned(string s, out float v)
    {
        v = 0f;
        if (string.IsNullOrEmpty(s) || s == Mixed) return false; // null guard: a deselect can deliver null
        s = s.Replace(',', '.');                                 // decimal-comma locales: "5,5" means 5.5
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }
}
