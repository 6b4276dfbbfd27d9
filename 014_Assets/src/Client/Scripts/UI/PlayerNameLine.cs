/*
 * One row of the player list, showing a username and, in conference mode only, mic and camera
 * icons. A mic-active report shows the active icon and starts a 0.4-second countdown in Update,
 * and the icon reverts to inactive when no newer report arrives in time. While the user is muted,
 * the muted icon stays in place.
 */
using Byn.Unity.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameLine : MonoBehaviour
{
    private bool _isConferenceModeActive = false;
    private bool _isCamActive = false;
    private bool _isMuted = false;
    private bool _isInited = false;
    
    private const float TIME_TO_SPEAKING_MARK_GOES_OFF = 0.4f;
    [SerializeField] private TextMeshProUGUI _textLine;
    [SerializeField] private Image _micIcon;
    [SerializeField] private Image _videoIcon;
    [SerializeField] private Sprite _micMuted;
    [SerializeField] private Sprite _micActive;
    [SerializeField] private Sprite _micInactive;
    [SerializeField] private Sprite _camActive;
    [SerializeField] private Sprite _camInactive;
    
    private float _currentTimeLeftForSpeakingOff;

    public void Init(string username, bool isConferenceActive)
    {
        // The mode must be stored before SetShowConfInfo, which checks it. Outside conference mode
        // the icons stay as the prefab has them and every setter returns early.
        _isConferenceModeActive = isConferenceActive;
        _textLine.text = username;
        SetShowConfInfo(true);
        _isInited = true;
    }

    void Update()
    {
        if (!_isConferenceModeActive)
            return;
        if (!_isInited)
            return;

        // Each active report resets the countdown, so reports at 0 and 0.3 seconds keep the icon
        // active until about 0.7 seconds.
        _currentTimeLeftForSpeakingOff -= Time.deltaTime;
        if (_currentTimeLeftForSpeakingOff <= 0)
        {
            SwitchSpeakingVisuals(false);
        }
    }
    
    public void SetMicMuteAndActive(bool isMuted, bool isMicActive)
    {
        if (!_isConferenceModeActive)
            return;

        // Muted wins over active: the muted icon is shown and the timer is not reset.
        // SwitchSpeakingVisuals also skips while muted, so the countdown cannot overwrite the
        // muted icon.
        _isMuted = isMuted;

        // mic is muted
        if (_isMuted)
        {
            _micIcon.sprite = _micMuted;
            return;
        }

        // mic is not muted
        // mic is active
        if (isMicActive)
        {
            _micIcon.sprite = _micActive;
            _currentTimeLeftForSpeakingOff = TIME_TO_SPEAKING_MARK_GOES_OFF;
        }
        // mic is not active
        else
        {
            _micIcon.sprite = _micInactive;
        }
    }

    public void SetCamActive(bool isCamActive)
    {
        if (!_isConferenceModeActive)
            return;

        _isCamActive = isCamActive;
        if (_isCamActive)
            _videoIcon.sprite = _camActive;
        else
            _videoIcon.sprite = _camInactive;
    }

    void SwitchSpeakingVisuals(bool isSpeaking)
    {
        if (!_isConferenceModeActive)
            return;

        if (_isMuted)
            return;
        // we're setting visuals to speaking
        if (isSpeaking)
            _micIcon.sprite = _micActive;
        // visuals to not speaking
        else
            _micIcon.sprite = _micInactive;
    }

    private void SetShowConfInfo(bool toShow)
    {
        if (!_isConferenceModeActive)
            return;

        _micIcon.gameObject.SetActive(toShow);
        _videoIcon.gameObject.SetActive(toShow);
    }
}
