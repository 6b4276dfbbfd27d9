using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tint seam for the flat editor buttons. State backgrounds stay on the stock Selectable
/// color block; only the label color and text are driven here.
/// </summary>
public class EditorUiButtonView : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private TMP_Text _label;

    [SerializeField] private Color _labelNormal   = new Color(0.9608f, 0.9608f, 0.9608f, 1f);
    [SerializeField] private Color _labelDisabled = new Color(0.5804f, 0.5804f, 0.5804f, 1f);

    public Button Button => _button;

    /// <summary>
    /// The disabled state greys only the label. The background follows the Selectable's color
    /// block.
    /// </summary>
    public void SetInteractable(bool on)
    {
        if (_button != null) _button.interactable = on;
        if (_label != null) _label.color = on ? _labelNormal : _labelDisabled;
    }

    public void SetLabel(string text)
    {
        if (_label != null) _label.text = text;
    }
}
