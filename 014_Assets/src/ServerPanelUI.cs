/*
 * Fills one room row: a join button, a "player : room" label, and a player count. The count goes
 * through a localized string when one is assigned and is written as a plain number otherwise.
 * OnDestroy detaches the button and localized-string handlers.
 */
using System;
using DORVILIN.Relay.Bootstrap;
using WebModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class ServerPanelUI : MonoBehaviour
{
    [SerializeField]
    private Button _joinRoomButton;
    [SerializeField]
    private TextMeshProUGUI _roomName;
    [SerializeField]
    private TextMeshProUGUI _playerCount;
    [SerializeField]
    private LocalizedString _playerCountLS;

    public void InitData(RoomModel roomOpened, Action clickAction, bool isEnglish)
    {
        if(_joinRoomButton!=null)
        {
            // Clearing first means a second InitData on the same row replaces the click action
            // instead of adding another one.
            _joinRoomButton.onClick.RemoveAllListeners();
            _joinRoomButton.onClick.AddListener(()=> {clickAction?.Invoke();});
        }
        
        if(_roomName!=null)
            _roomName.text = roomOpened.playerName + " : " + roomOpened.roomName;
        
        if (_playerCountLS != null && !_playerCountLS.IsEmpty)
        {
            // Removing the handler before adding it keeps a single subscription when InitData runs
            // again on a reused row.
            _playerCountLS.StringChanged -= UpdatePlayerCountText;
            _playerCountLS.StringChanged += UpdatePlayerCountText;
            // The count is the only format argument. RefreshString then produces the text, which
            // arrives through StringChanged in UpdatePlayerCountText.
            _playerCountLS.Arguments = new object[] { roomOpened.playersCount };
            _playerCountLS.RefreshString();
        }
        else if (_playerCount != null)
        {
            _playerCount.text = roomOpened.playersCount.ToString();
        }
    }

    private void UpdatePlayerCountText(string text)
    {
        if (_playerCount != null)
            _playerCount.text = text ?? "";
    }

    private void OnDestroy()
    {
        if (_joinRoomButton != null)
        {
            _joinRoomButton.onClick.RemoveAllListeners();
        }

        if (_playerCountLS != null)
        {
            _playerCountLS.StringChanged -= UpdatePlayerCountText;
        }
    }
}
