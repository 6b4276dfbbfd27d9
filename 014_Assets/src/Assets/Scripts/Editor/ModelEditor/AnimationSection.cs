/*
 * Keeps a ModelAnimationController on this object, creating one in Awake if absent, and points it
 * at the selected object. The clip, play, scrub, time and loop controls mirror that controller.
 * Bind retargets the controller and calls RefreshUi. Update then moves the slider while playing
 * and rewrites the time and play labels each frame. Control callbacks forward to the controller,
 * and _uiLock marks the stretches where code writes into the dropdown or slider so their handlers
 * ignore those changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector section that drives the selection's ModelAnimationController:
/// current clip, play/pause, scrubbing and looping.
/// </summary>
public class AnimationSection : InspectorSection
{
    [SerializeField] private Button _clipButton;
    [SerializeField] private TMP_Dropdown _clipDropdown;
    [SerializeField] private TMP_Text _clipLabel;
    [SerializeField] private Button _playButton;
    [SerializeField] private TMP_Text _playLabel;
    [SerializeField] private Slider _scrubSlider;
    [SerializeField] private TMP_Text _timeLabel;
    [SerializeField] private Toggle _loopToggle;

    private ModelAnimationController _anim;
    private GameObject _current;
    /// <summary>
    /// True only while code sets the dropdown or slider; OnClipPicked and OnScrub return early
    /// while it is set.
    /// </summary>
    private bool _uiLock;

    protected override void Awake()
    {
        base.Awake();
        _anim = GetComponent<ModelAnimationController>();
        if (_anim == null)
        {
            // After this _anim is never null, and the other methods use it without checks.
            _anim = gameObject.AddComponent<ModelAnimationController>();
        }

        if (_clipButton != null)
        {
            _clipButton.onClick.AddListener(OnClipCycle);
        }

        if (_clipDropdown != null)
        {
            _clipDropdown.onValueChanged.AddListener(OnClipPicked);
        }

        if (_playButton != null)
        {
            _playButton.onClick.AddListener(OnPlayPause);
        }

        if (_scrubSlider != null)
        {
            // The slider holds normalized clip time from 0 to 1, not seconds.
            _scrubSlider.minValue = 0f;
            _scrubSlider.maxValue = 1f;
            _scrubSlider.wholeNumbers = false;
            _scrubSlider.onValueChanged.AddListener(OnScrub);
        }

        if (_loopToggle != null)
        {
            _loopToggle.onValueChanged.AddListener(OnLoop);
        }
    }

    // Show only for selections that carry an Animation component with clips
    // or an AnimatorController with clips.
    public override bool AppliesTo(InspectorContext ctx)
    {
        return ctx.IsSelection && HasAnyClips(ctx.Primary);
    }

    public override void Bind(InspectorContext ctx)
    {
        GameObject target = ctx.Primary;
        // Rebinding the same object keeps the controller and the controls as they are.
        if (target == _current)
        {
            return;
        }

        _current = target;
        _anim.SetTargetRoot(target != null ? target.transform : null);
        RefreshUi();
    }

    public override void Unbind()
    {
        if (_current == null)
        {
            return;
        }

        _current = null;
        _anim.ClearTarget();
    }

    private void Update()
    {
        if (_current == null || !_anim.HasClips)
        {
            return;
        }

        // The slider follows playback only while playing, so a paused clip keeps the scrubbed
        // position.
        if (_anim.IsPlaying && _scrubSlider != null)
        {
            _uiLock = true;
            _scrubSlider.SetValueWithoutNotify(_anim.CurrentNormalizedTime);
            _uiLock = false;
        }

        UpdateTimeLabel();
        if (_playLabel != null)
        {
            _playLabel.text = _anim.IsPlaying
                ? ModelViewLocalization.Get("model_editor.animation.pause", "Pause")
                : ModelViewLocalization.Get("model_editor.animation.play", "Play");
        }
    }

    private void OnClipCycle()
    {
        if (!_anim.HasClips)
        {
            return;
        }

        // Wraps to the first clip: with 3 clips at index 2, (2 + 1) % 3 gives 0.
        _anim.SetClipIndex((_anim.CurrentClipIndex + 1) % _anim.ClipCount);
        RefreshUi();
    }

    private void OnClipPicked(int index)
    {
        if (_uiLock || !_anim.HasClips)
        {
            return;
        }

        // Out-of-range picks are clamped, so index 5 with 3 clips selects clip 2.
        _anim.SetClipIndex(Mathf.Clamp(index, 0, _anim.ClipCount - 1));
        RefreshUi();
    }

    private void OnPlayPause()
    {
        if (!_anim.HasClips)
        {
            return;
        }

        // The label is set here too, so it shows the new state before the next Update.
        _anim.TogglePlayPause();
        if (_playLabel != null)
        {
            _playLabel.text = _anim.IsPlaying
                ? ModelViewLocalization.Get("model_editor.animation.pause", "Pause")
                : ModelViewLocalization.Get("model_editor.animation.play", "Play");
        }
    }

    private void OnScrub(float v)
    {
        if (_uiLock || !_anim.HasClips)
        {
            return;
        }

        _anim.SetNormalizedTime(v);
        UpdateTimeLabel();
    }

    private void OnLoop(bool on)
    {
        _anim.SetLoopPlayback(on);
    }

    private void RefreshUi()
    {
        if (_clipLabel != null)
        {
            _clipLabel.text = _anim.HasClips
                ? _anim.GetClipName(_anim.CurrentClipIndex)
                : ModelViewLocalization.Get("model_editor.animation.clip_none", "-");
        }

        if (_clipDropdown != null)
        {
            _uiLock = true;
            // With no clips the dropdown gets one placeholder entry and is disabled below.
            List<string> names = _anim.HasClips
                ? new List<string>(_anim.GetClipNamesSnapshot())
                : new List<string> { ModelViewLocalization.Get("model_editor.animation.clip_none", "-") };
            // Options are replaced only when the count or any text differs, so an unchanged list
            // is not rebuilt on every refresh.
            bool same = _clipDropdown.options.Count == names.Count;
            for (int i = 0; same && i < names.Count; i++)
            {
                same = _clipDropdown.options[i].text == names[i];
            }

            if (!same)
            {
                _clipDropdown.ClearOptions();
                _clipDropdown.AddOptions(names);
            }

            // Without clips the value is pinned to the placeholder at 0.
            _clipDropdown.SetValueWithoutNotify(
                _anim.HasClips ? Mathf.Clamp(_anim.CurrentClipIndex, 0, names.Count - 1) : 0);
            _clipDropdown.interactable = _anim.HasClips;
            _uiLock = false;
        }

        if (_playLabel != null)
        {
            _playLabel.text = _anim.IsPlaying
                ? ModelViewLocalization.Get("model_editor.animation.pause", "Pause")
                : ModelViewLocalization.Get("model_editor.animation.play", "Play");
        }
        if (_scrubSlider != null)
        {
            // Set without notify so the refresh does not trigger a seek through OnScrub.
            _scrubSlider.SetValueWithoutNotify(_anim.CurrentNormalizedTime);
        }
        if (_loopToggle != null)
        {
            _loopToggle.SetIsOnWithoutNotify(_anim.LoopPlayback);
        }

        UpdateTimeLabel();
    }

    private void UpdateTimeLabel()
    {
        if (_timeLabel == null)
        {
            return;
        }

        float len = _anim.CurrentClipLength;
        // Elapsed time is normalized time times clip length, so 0.25 of an 8 s clip reads
        // "2.0/8.0s".
        _timeLabel.text = ModelViewLocalization.Format(
            "model_editor.animation.time_readout", "{0}/{1}s",
            (_anim.CurrentNormalizedTime * len).ToString("0.0"),
            len.ToString("0.0"));
    }

    private static bool HasAnyClips(GameObject root)
    {
        if (root == null)
        {
            return false;
        }

        // Inactive children count too, and an Animation component with clips is enough.
        Animation animation = root.GetComponentInChildren<Animation>(true);
        if (animation != null && animation.GetClipCount() > 0)
        {
            return true;
        }

        // Otherwise an Animator counts only when its controller lists at least one clip.
        Animator animator = root.GetComponentInChildren<Animator>(true);
        return animator != null
            && animator.runtimeAnimatorController != null
            && animator.runtimeAnimatorController.animationClips != null
            && animator.runtimeAnimatorController.animationClips.Length > 0;
    }
}
