/*
 * Recolors a Toggle when its value changes, listening only while enabled. When on, normal and
 * selected use selectOff and highlighted uses selectOn; when off, the colors swap.
 */
using UnityEngine;
using UnityEngine.UI;

public class TogglesChanger : MonoBehaviour
{
    public Toggle toggle;
    public Color selectOn;
    public Color selectOff;

    private void OnEnable()
    {
        toggle.onValueChanged.AddListener(SetToggleState);
    }

    private void OnDisable()
    {
        toggle.onValueChanged.RemoveListener(SetToggleState);
    }

    public void SetToggleState(bool isOn)
    {
        // ColorBlock is a struct, so the edited copy must be assigned back to the toggle.
        ColorBlock colors = toggle.colors;

        if (isOn)
        {
            colors.normalColor = selectOff;
            colors.highlightedColor = selectOn;
            colors.selectedColor = selectOff;
        }
        else
        {
            colors.normalColor = selectOn;
            colors.highlightedColor = selectOff;
            colors.selectedColor = selectOn;
        }

        toggle.colors = colors;
    }
}
