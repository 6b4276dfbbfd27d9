using UnityEngine;
using UnityEngine.UI;

// A row of preset-colour swatches: clicking one pushes that colour into the picker, which then goes through
// its usual Set() so it updates its own knobs/fields and fires onColorChanged like any other colour pick.
public class UiSwatchRow : MonoBehaviour
{
    [SerializeField]
    ColorPickerHSV _picker;

    [SerializeField]
    Button[] _buttons;

    [SerializeField]
    Color[] _colors;

    void OnEnable()
    {
        if (_buttons == null) return;

        for (var i = 0; i < _buttons.Length; i++)
        {
            // Buttons beyond the end of _colors get no listener, so Pick's index always falls
            // inside _colors.
            if (_buttons[i] == null || _colors == null || i >= _colors.Length) continue;

            var captured = i;

            // Copy of i, so each button picks its own colour.
            _buttons[i].onClick.AddListener(() => Pick(captured));
        }
    }

    void OnDisable()
    {
        if (_buttons == null) return;

        for (var i = 0; i < _buttons.Length; i++)
        {
            // This removes every runtime listener on the buttons, not only Pick.
            if (_buttons[i] != null) _buttons[i].onClick.RemoveAllListeners();
        }
    }

    void Pick(int i)
    {
        if (_picker != null) _picker.SetColor(_colors[i]);
    }
}
