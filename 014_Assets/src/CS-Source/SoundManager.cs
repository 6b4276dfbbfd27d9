/*
 * Scene-level audio service that plays sound effects through one AudioSource and fades, pauses and
 * stops music on another. It also mirrors the user's room, chat and SFX volumes. Init subscribes
 * to UserSettings change events and applies the current values at once, and OnDestroy removes
 * those subscriptions. Only the SFX volume is applied to audio here, through the mixer or, without
 * one, directly on both sources; the other two volumes are only stored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Central manager for game audio. Plays UI click sounds and applies volume settings.
/// </summary>
public class SoundManager : MonoBehaviour, IServiceEntry
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _sfxSource;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip _buttonHoverSound;
    [SerializeField] private AudioClip _buttonClickSound;

    [Header("Volume Settings")]
    [SerializeField] private AudioMixer _audioMixer;
    private UserSettings _userSettings;
    
    /// <summary>
    /// Static, so the room volume is shared by all instances and readable without one through
    /// SceneVolume.
    /// </summary>
    private static float _sceneVolume = 1f;
    private float _chatVolume = 1f;
    private float _sfxVolume = 1f;

    public static float SceneVolume => _sceneVolume;
    public float ChatVolume => _chatVolume;
    public float SFXVolume => _sfxVolume;

    public void Init()
    {
        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _userSettings.RoomVolumeChanged += SetGameRoomVolume;
        _userSettings.ChatVolumeChanged += SetChatVolume;
        _userSettings.SfxVolumeChanged += SetSFXVolume;
        
        // Applying the current values right after subscribing keeps the fields in step before any
        // change event fires.
        SetGameRoomVolume(_userSettings.GetRoomVolume());
        SetChatVolume(_userSettings.GetChatVolume());
        SetSFXVolume(_userSettings.GetAppSFXVolume());
        
        _sfxSource.PlayOneShot(_buttonClickSound, 0f);
        _musicSource.PlayOneShot(_buttonClickSound, 0f);
    }

    public void PlaySFX(AudioClip clip, float volumeScale = 1f)
    {
        // A missing clip or source is skipped silently instead of throwing.
        if (clip != null && _sfxSource != null)
        {
            _sfxSource.PlayOneShot(clip, volumeScale);
        }
    }

    public void PlayButtonHoverSound() { }

    /// <summary>Play the configured click sound.</summary>
    public void PlayButtonClickSound()
    {
        PlaySFX(_buttonClickSound);
    }

    /// <summary>Fade music in over <paramref name="duration"/> seconds.</summary>
    public IEnumerator FadeInMusic(float duration)
    {
        // The fade target is the source's volume at call time. For example, a duration of 2 s with
        // 1 s elapsed gives half that volume.
        float targetVolume = _musicSource.volume;
        _musicSource.volume = 0f;
        _musicSource.Play();

        float elapsed = 0f;
        while (elapsed < duration)
        {
            _musicSource.volume = Mathf.Lerp(0f, targetVolume, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The loop exits before the ratio reaches 1, so the exact target is set here. A duration
        // of zero or less skips the loop entirely.
        _musicSource.volume = targetVolume;
    }

    /// <summary>Fade music out over <paramref name="duration"/> seconds.</summary>
    public IEnumerator FadeOutMusic(float duration)
    {
        float startVolume = _musicSource.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            _musicSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        _musicSource.Stop();
        // Restoring the start volume after Stop lets the next Play begin at the previous level.
        _musicSource.volume = startVolume;
    }

    /// <summary>Pause the currently playing music.</summary>
    public void PauseMusic() => _musicSource.Pause();

    /// <summary>Resume paused music.</summary>
    public void ResumeMusic() => _musicSource.UnPause();

    /// <summary>Immediately stop all playing audio.</summary>
    public void StopAllSounds()
    {
        _musicSource.Stop();
        _sfxSource.Stop();
    }
    
    private void SetChatVolume(float volume)
    {
        _chatVolume = volume;
    }
    
    private void SetGameRoomVolume(float volume)
    {
        _sceneVolume = volume;
    }
    
    private void SetSFXVolume(float volume)
    {
        _sfxVolume = volume;
        if (_audioMixer != null)
        {
            // Converts linear volume to decibels: 1 gives 0 dB and 0.5 about -6 dB, while 0 is
            // clamped to 0.0001, giving -80 dB instead of negative infinity.
            _audioMixer.SetFloat("SFXVolume", Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20);
        }
        else
        {
            _musicSource.volume = volume;
            _sfxSource.volume = volume;
        }
    }

    private void OnDestroy()
    {
        _userSettings.RoomVolumeChanged -= SetGameRoomVolume; 
        _userSettings.ChatVolumeChanged -= SetChatVolume; 
        _userSettings.SfxVolumeChanged -= SetSFXVolume; 
    }
}
