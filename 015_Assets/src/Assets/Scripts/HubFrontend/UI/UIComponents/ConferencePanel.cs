/*
 * Shows one conference participant: a nickname, a video texture or placeholder, and a mic icon for
 * muted, idle or speaking. SetUserSpeaking shows the active sprite and starts a 0.5 s countdown;
 * Update restores the idle sprite when the countdown ends, unless another call restarted it. While
 * muted, the speaking visuals are skipped and the muted sprite stays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConferencePanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _nicknameText;
    [SerializeField] private UnityEngine.UI.Image _speakingIcon;
    [SerializeField] private RawImage _image;
    [SerializeField] private UnityEngine.Sprite  _micActive;
    [SerializeField] private UnityEngine.Sprite  _micInActive;
    [SerializeField] private UnityEngine.Sprite  _micMuted;
    [SerializeField] private Texture           _noImgOnVideo;

    public bool _isCamActive = false;
    public bool _isMuted = false;

    /// <summary>
    /// How long the speaking icon stays on after the last SetUserSpeaking call.
    /// </summary>
    private const float TIME_TO_SPEAKING_MARK_GOES_OFF = 0.5f;
    private float _currentTimeLeftForSpeakingOff;

    /// <summary>
    /// True once the countdown has been handled; Update then does nothing until SetUserSpeaking
    /// re-arms it.
    /// </summary>
    private bool _wasSpeakingSwitched;

    
    
    
    /// <summary>
    /// When isActive is false, the placeholder is shown and texture2D is ignored.
    /// </summary>
    public void SetCamActive(bool isActive, Texture2D texture2D = null)
    {
        _isCamActive = isActive;
        
        SetVideoTexture(!isActive, texture2D);
    }

    /// <summary>
    /// Writes texture to texture panel image.
    /// noTex parameter sets default variant.
    /// </summary>
    /// <param name="noTex">is no color variant</param>
    /// <param name="texture2D">if noTex = true => this param ignores</param>
    public void SetVideoTexture(bool noTex, Texture2D texture2D)
    {
        if (noTex)
            _image.texture = _noImgOnVideo;
        else
            _image.texture = texture2D;
    }

    public void SetNickName(string name)
    {
        _nicknameText.text = name;
    }

    public string GetNickName()
    {
        return _nicknameText.text;
    }

    public RawImage GetRawImage()
    {
        return _image;
    }

    public bool IsImageDefault()
    {
        // Compares texture references, so true only while the placeholder itself is assigned.
        return _image.texture == _noImgOnVideo;
    }

    public void SetUserSpeaking()
    {
        // Each call restarts the full 0.5 s, so repeated calls keep the icon lit.
        _currentTimeLeftForSpeakingOff = TIME_TO_SPEAKING_MARK_GOES_OFF;
        _wasSpeakingSwitched = false;
        SwitchSpeakingVisuals(true);
    }

    public void SwitchMute()
    {
        SetUserMute(!_isMuted);
    }

    public void SetUserMute(bool isMuted)
    {
        SetMute(isMuted);
    }

    /// <summary>
    /// Sets to default state.
    /// </summary>
    public void Init()
    {
        // Setting the flag stops Update from acting on a stale countdown; a muted panel keeps its
        // muted sprite.
        SwitchSpeakingVisuals(false);
        _wasSpeakingSwitched = true;
    }

    private void Update()
    {
        // Counts down every frame, even when disarmed; SetUserSpeaking resets it before re-arming.
        _currentTimeLeftForSpeakingOff -= Time.deltaTime;
        if(_wasSpeakingSwitched)
            return;
        if (_currentTimeLeftForSpeakingOff <= 0)
        {
            _wasSpeakingSwitched = true;
            SwitchSpeakingVisuals(false);
        }
    }
    
    private void SetMute(bool isMute)
    {
        _isMuted = isMute;
        if (isMute)
        {
            _speakingIcon.sprite = _micMuted;
        }
        else
        {
            _speakingIcon.sprite = _micInActive;
        }
    }

    /// <summary>
    /// changes speaking visuals of user panel
    /// </summary>
    /// <param name="isSpeaking">is user speaking</param>
    private void SwitchSpeakingVisuals(bool isSpeaking)
    {
        // While muted, no speaking change may replace the muted sprite.
        if(_isMuted)
            return;
        
        if (isSpeaking)
        {
            _speakingIcon.sprite = _micActive;
        }
        else
        {
            _speakingIcon.sprite = _micInActive;
        }
    }

    
}
