using UnityEngine;
using UnityEngine.UI;

public class CompactDropdownItemRemove : MonoBehaviour
{
    [SerializeField] Button _button;

    void OnEnable()
    {
        if (_button != null) _button.onClick.AddListener(OnClick);
    }

    void OnDisable()
    {
        if (_button != null) _button.onClick.RemoveListener(OnClick);
    }

    void OnClick()
    {
        var switcher = GetComponentInParent<CompactModelSwitcher>();
        int index = OptionIndex();
        // A negative index is never forwarded to the switcher.
        if (switcher != null && index >= 0) switcher.RequestRemove(index);
    }

    // The option rows are named "Item {i}: {name}", so the number after "Item " is the index - read it
    // rather than counting siblings, which would also count the template the rows are cloned from.
    int OptionIndex()
    {
        string n = name;
        if (n.StartsWith("Item "))
        {
            int colon = n.IndexOf(':');
            // Example: "Item 3: Chair" has its colon at 6, so "3" is parsed and 3 is returned.
            // Without a colon after position 5, everything after "Item " is parsed.
            int end = colon > 5 ? colon : n.Length;
            if (int.TryParse(n.Substring(5, end - 5).Trim(), out int i)) return i;
        }
        return transform.GetSiblingIndex() - 1;
    }
}
