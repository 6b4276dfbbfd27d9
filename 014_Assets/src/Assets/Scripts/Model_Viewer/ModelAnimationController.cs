using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exposes clips from a model's legacy Animation and Animator controller through one index. Legacy
/// clips play via their AnimationState. Animator clips are sampled by hand each frame with the
/// Animator disabled.
/// </summary>
public class ModelAnimationController : MonoBehaviour
{
    private enum ClipSourceType
    {
        Legacy,
        Mecanim
    }
    
    /// <summary>
    /// These four lists are parallel and share one index. _legacyStateNames holds an empty string
    /// for Animator clips.
    /// </summary>
    private readonly List<AnimationClip>    _clips        = new List<AnimationClip>();
    private readonly List<string>           _clipNames    = new List<string>();
    private readonly List<ClipSourceType>   _clipSources  = new List<ClipSourceType>();
    private readonly List<string>           _legacyStateNames = new List<string>();

    private GameObject        _targetRoot;
    private Animation         _legacyAnimation;
    private Animator          _animator;
    /// <summary>
    /// -1 means no clip is selected; every index use is range-checked against it.
    /// </summary>
    private int               _currentClipIndex = -1;
    private bool              _isPlaying;
    private bool              _loopPlayback;
    /// <summary>
    /// Kept in [0, 1].
    /// </summary>
    private float             _normalizedTime;

    public bool  HasClips            => _clips.Count > 0;
    public bool  IsPlaying           => _isPlaying;
    public int   ClipCount           => _clips.Count;
    public int   CurrentClipIndex    => _currentClipIndex;
    public float CurrentNormalizedTime => _normalizedTime;
    public bool  LoopPlayback        => _loopPlayback;

    public float CurrentClipLength
    {
        get
        {
            if (_currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return 0f;
            return _clips[_currentClipIndex] != null ? _clips[_currentClipIndex].length : 0f;
        }
    }

    private void Update()
    {
        if (_targetRoot == null || _currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;

        if (_clipSources[_currentClipIndex] == ClipSourceType.Legacy)
        {
            UpdateLegacy();
            return;
        }

        UpdateMecanimLikeSampling();
    }

    public void SetTargetRoot(Transform targetRoot)
    {
        _targetRoot = targetRoot != null ? targetRoot.gameObject : null;
        RebuildClips();
    }

    public void ClearTarget()
    {
        StopLegacyPlayback();
        if (_animator != null) _animator.enabled = false;

        _targetRoot = null;
        _legacyAnimation = null;
        _animator = null;
        _clips.Clear();
        _clipNames.Clear();
        _clipSources.Clear();
        _legacyStateNames.Clear();
        _currentClipIndex = -1;
        _isPlaying = false;
        _normalizedTime = 0f;
    }

    public void SetLoopPlayback(bool loopPlayback)
    {
        _loopPlayback = loopPlayback;
        
        if (_currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;
        if (_clipSources[_currentClipIndex] != ClipSourceType.Legacy) return;

        var state = GetCurrentLegacyState();
        // Legacy wrap mode is updated immediately. Animator clips read _loopPlayback each frame
        // instead.
        if (state != null) state.wrapMode = _loopPlayback ? WrapMode.Loop : WrapMode.ClampForever;
    }

    public string GetClipName(int index)
    {
        if (index < 0 || index >= _clipNames.Count) return string.Empty;
        return _clipNames[index];
    }

    /// <summary>
    /// A copy is returned, so callers cannot alter the internal list.
    /// </summary>
    public IReadOnlyList<string> GetClipNamesSnapshot() => new List<string>(_clipNames);

    public void TogglePlayPause()
    {
        if (!HasClips) return;
        if (_isPlaying) Pause();
        else Play();
    }

    public void Pause()
    {
        if (!HasClips || _currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;

        if (_clipSources[_currentClipIndex] == ClipSourceType.Legacy)
        {
            var state = GetCurrentLegacyState();
            if (state != null) state.speed = 0f;
        }

        _isPlaying = false;
    }

    public void Play()
    {
        if (!HasClips || _currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;
        // Pressing play at (or within 0.001 of) the end restarts from the beginning.
        if (_normalizedTime >= 0.999f) _normalizedTime = 0f;

        if (_clipSources[_currentClipIndex] == ClipSourceType.Legacy)
        {
            PlayLegacy();
            return;
        }

        _isPlaying = true;
    }

    public void SetClipIndex(int index)
    {
        if (index < 0 || index >= _clips.Count) return;

        // Switching clips stops legacy playback and poses the new clip's first frame, paused.
        StopLegacyPlayback();
        _currentClipIndex = index;
        _normalizedTime = 0f;
        _isPlaying = false;
        SampleCurrentClip();
    }

    public void ResetToDefault()
    {
        if (!HasClips)
        {
            _currentClipIndex = -1;
            _normalizedTime = 0f;
            _isPlaying = false;
            return;
        }

        SetClipIndex(0);
    }

    public void SetNormalizedTime(float normalizedTime)
    {
        _normalizedTime = Mathf.Clamp01(normalizedTime);
        if (_currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;

        if (_clipSources[_currentClipIndex] == ClipSourceType.Legacy)
        {
            // While playing, the legacy state keeps running from the new time. When paused, it is
            // posed and stopped.
            SampleLegacyAtNormalizedTime(_normalizedTime, _isPlaying);
            return;
        }

        SampleCurrentClip();
    }

    private void UpdateLegacy()
    {
        if (!_isPlaying || _legacyAnimation == null) return;

        var clip = _clips[_currentClipIndex];
        var state = GetCurrentLegacyState();
        if (clip == null || state == null || clip.length <= 0f) return;

        // Max guards against dividing by zero. Looping state time keeps growing, so Repeat wraps
        // it: 5.5 s on a 2 s clip gives 0.75.
        float normalized = state.time / Mathf.Max(0.0001f, clip.length);
        if (_loopPlayback) _normalizedTime = Mathf.Repeat(normalized, 1f);
        else
        {
            _normalizedTime = Mathf.Clamp01(normalized);
            // ClampForever does not stop on its own. The last frame is frozen by hand and playback
            // marked as ended.
            if (state.time >= clip.length)
            {
                state.speed = 0f;
                state.time = clip.length;
                _legacyAnimation.Sample();
                _isPlaying = false;
            }
        }
    }

    private void UpdateMecanimLikeSampling()
    {
        if (!_isPlaying) return;

        var clip = _clips[_currentClipIndex];
        if (clip == null || clip.length <= 0f) return;

        // Example: a 2 s clip at 16 ms per frame advances by 0.008. When looping, %= keeps the
        // overshoot past 1.
        _normalizedTime += Time.deltaTime / clip.length;
        if (_normalizedTime >= 1f)
        {
            if (_loopPlayback) _normalizedTime %= 1f;
            else
            {
                _normalizedTime = 1f;
                _isPlaying = false;
            }
        }
        SampleCurrentClip();
    }

    private void PlayLegacy()
    {
        var clip = _clips[_currentClipIndex];
        var state = GetCurrentLegacyState();
        if (_legacyAnimation == null || clip == null || state == null) return;

        _legacyAnimation.enabled = true;
        // AlwaysAnimate keeps the pose updating even when the model's renderers are off screen.
        _legacyAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
        // Stopping first resets other states, so only the selected one contributes.
        _legacyAnimation.Stop();

        state.enabled = true;
        state.weight = 1f;
        state.layer = 0;
        state.wrapMode = _loopPlayback ? WrapMode.Loop : WrapMode.ClampForever;
        state.time = Mathf.Clamp01(_normalizedTime) * Mathf.Max(0.0001f, clip.length);
        state.speed = 1f;
        _legacyAnimation.Play(state.name);
        
        _isPlaying = true;
    }

    private void SampleCurrentClip()
    {
        if (_targetRoot == null || _currentClipIndex < 0 || _currentClipIndex >= _clips.Count) return;
        if (_clipSources[_currentClipIndex] == ClipSourceType.Legacy)
        {
            SampleLegacyAtNormalizedTime(_normalizedTime, false);
            return;
        }

        var clip = _clips[_currentClipIndex];
        if (clip == null) return;

        float sampleTime = Mathf.Clamp01(_normalizedTime) * Mathf.Max(0.0001f, clip.length);
        // The Animator is disabled so it does not overwrite the hand-sampled pose.
        if (_animator != null) _animator.enabled = false;
        clip.SampleAnimation(_targetRoot, sampleTime);
    }

    private void SampleLegacyAtNormalizedTime(float normalizedTime, bool keepPlaying)
    {
        var clip = _clips[_currentClipIndex];
        var state = GetCurrentLegacyState();
        if (_legacyAnimation == null || clip == null || state == null) return;

        _legacyAnimation.enabled = true;
        _legacyAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
        _legacyAnimation.Stop();

        state.enabled = true;
        state.weight = 1f;
        state.layer = 0;
        state.wrapMode = _loopPlayback ? WrapMode.Loop : WrapMode.ClampForever;
        state.time = Mathf.Clamp01(normalizedTime) * Mathf.Max(0.0001f, clip.length);
        state.speed = keepPlaying ? 1f : 0f;

        _legacyAnimation.Play(state.name);
        // Sample writes the pose right away. Stopping afterwards when not playing leaves nothing
        // advancing on its own.
        _legacyAnimation.Sample();

        if (!keepPlaying) _legacyAnimation.Stop();
    }

    private AnimationState GetCurrentLegacyState()
    {
        if (_legacyAnimation == null || _currentClipIndex < 0 || _currentClipIndex >= _legacyStateNames.Count) return null;

        var stateName = _legacyStateNames[_currentClipIndex];
        if (string.IsNullOrWhiteSpace(stateName)) return null;

        return _legacyAnimation[stateName];
    }

    private void StopLegacyPlayback()
    {
        if (_legacyAnimation == null) return;
        _legacyAnimation.Stop();
    }

    private void RebuildClips()
    {
        _clips.Clear();
        _clipNames.Clear();
        _clipSources.Clear();
        _legacyStateNames.Clear();
        _currentClipIndex = -1;
        _normalizedTime = 0f;
        _isPlaying = false;
        _legacyAnimation = null;
        _animator = null;

        if (_targetRoot == null) return;

        // Only the first Animation found is used, including on inactive children.
        _legacyAnimation = _targetRoot.GetComponentInChildren<Animation>(true);
        if (_legacyAnimation != null)
        {
            _legacyAnimation.enabled = true;
            // This keeps the model from starting its default clip by itself.
            _legacyAnimation.playAutomatically = false;
            _legacyAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
            _legacyAnimation.Stop();

            foreach (AnimationState state in _legacyAnimation)
            {
                // Duplicates are skipped by clip. A clip on both the Animation and the Animator
                // controller is therefore treated as legacy.
                if (state == null || state.clip == null || _clips.Contains(state.clip)) continue;
                _clips.Add(state.clip);
                _clipNames.Add(string.IsNullOrWhiteSpace(state.clip.name)
                    ? $"Clip {_clips.Count}"
                    : state.clip.name);
                _clipSources.Add(ClipSourceType.Legacy);
                _legacyStateNames.Add(state.name);
            }
        }

        _animator = _targetRoot.GetComponentInChildren<Animator>(true);

        if (_animator != null)
        {
            if (_animator.runtimeAnimatorController != null)
            {
                foreach (var clip in _animator.runtimeAnimatorController.animationClips)
                {
                    if (clip == null || _clips.Contains(clip)) continue;
                    _clips.Add(clip);
                    _clipNames.Add(string.IsNullOrWhiteSpace(clip.name) ? $"Clip {_clips.Count}" : clip.name);
                    _clipSources.Add(ClipSourceType.Mecanim);
                    // An empty placeholder keeps the parallel lists aligned; it is never used as a
                    // state name.
                    _legacyStateNames.Add(string.Empty);
                }
            }

            // The Animator stays disabled for as long as this target is set; its clips are only
            // ever sampled by hand.
            _animator.enabled = false;
        }

        // The first clip is selected and posed at time 0, but does not play.
        if (_clips.Count > 0)
        {
            _currentClipIndex = 0;
            SampleCurrentClip();
        }
    }
}
