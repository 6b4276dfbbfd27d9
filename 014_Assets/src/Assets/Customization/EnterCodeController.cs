using DORVILIN.Relay.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The hub's "enter a room code" box: joins the private room whose join code the user typed.
public class EnterCodeController : MonoBehaviour
{
    [SerializeField] private TMP_InputField _codeInput;
    [SerializeField] private Button _enterButton;

    public void Init()
    {
        _enterButton.onClick.RemoveAllListeners();
        _enterButton.onClick.AddListener(EnterByCode);
    }

    private void EnterByCode()
    {
        string code = _codeInput.text?.Trim();
        if (string.IsNullOrEmpty(code))
            return;
        ServiceLocator.Resolve<GameEnterController>().StartJoin(new RoomServerRequestDTO { serverRequestEnum = ServerRequestEnum.JoinCode, joinCode = code });
    }
}
