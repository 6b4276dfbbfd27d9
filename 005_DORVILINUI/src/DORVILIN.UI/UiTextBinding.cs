/*
 * Writes a string into the TextMeshPro text on the same object, fetching the component on first
 * use and assigning only when the text differs.
 */
using UnityEngine;
using TMPro;

namespace DORVILIN.UI {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public sealed class UiTextBinding : MonoBehaviour {
        private TMP_Text _text;

        public void Apply(string value) {
            if (_text == null) {
                _text = GetComponent<TMP_Text>();
            }
            if (_text.text != value) {
                _text.text = value;
            }
        }
    }
}
