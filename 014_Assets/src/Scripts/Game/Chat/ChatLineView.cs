/*
 * Formats one chat line into a text component, with the nickname tinted by a configured color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.Chat
{
	public class ChatLineView : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _nicknameText;
		[SerializeField] private TextMeshProUGUI _messageText;
		[SerializeField] private Color _nicknameColor;

		public void Set(string nickname, string message)
		{
			string color = ColorUtility.ToHtmlStringRGB(_nicknameColor);
			// With no message text assigned, the call writes nothing.
			if (_messageText)
			{
				// ToHtmlStringRGB yields hex without alpha; the colon sits inside the color tag,
				// the message outside.
				_messageText.SetText("<color=#" + color + ">" + nickname + ": </color> " + message);
			}
		}
	}
}
