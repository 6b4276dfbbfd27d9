using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector section for StateCycler: enable switch, capture, step through named states, remove.
/// </summary>
public class StateCyclerSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo      _editor;
    [SerializeField] private ModelAnimationController _anim;
    [SerializeField] private Toggle              _enabledToggle;
    [SerializeField] private Button              _captureButton;
    [SerializeField] private TMP_Text            _countLabel;
    [SerializeField] private Button              _prevButton;
    [SerializeField] private Button              _nextButton;
    [SerializeField] private Button              _removeButton;
    [SerializeField] private TMP_InputField      _nameInput;
    [SerializeField] private Toggle              _transformToggle;
    [SerializeField] private Toggle              _materialsToggle;
    [SerializeField] private TMP_Dropdown        _clipDropdown;
    [SerializeField] private TMP_InputField      _durationInput;
    [SerializeField] private Toggle              _pingPongToggle;
    [SerializeField] private TMP_Dropdown        _easingDropdown;

    private GameObject _current;
    private bool _uiLock;

    // ---------- Setup ----------

    protected override void Awake()
    {
        base.Awake();
        // Fields left empty in the scene fall back to the shared service instances; every later
        // use still null-checks both.
        if (_editor == null) { _editor = EditorServices.Get<RuntimeModelIo>(); }
        if (_anim   == null) { _anim   = EditorServices.Get<ModelAnimationController>(); }

        if (_enabledToggle != null) { _enabledToggle.onValueChanged.AddListener(OnEnabledToggled); }
        if (_captureButton != null) { _captureButton.onClick.AddListener(OnCapture); }
        if (_prevButton    != null) { _prevButton.onClick.AddListener(()    => Step(-1)); }
        if (_nextButton    != null) { _nextButton.onClick.AddListener(()    => Step(1)); }
        if (_removeButton  != null) { _removeButton.onClick.AddListener(OnRemove); }
        if (_nameInput     != null) { _nameInput.onEndEdit.AddListener(OnName); }
        if (_transformToggle != null) { _transformToggle.onValueChanged.AddListener(OnTransformToggled); }
        if (_materialsToggle != null) { _materialsToggle.onValueChanged.AddListener(OnMaterialsToggled); }
        if (_clipDropdown != null) { _clipDropdown.onValueChanged.AddListener(OnClip); }
        if (_durationInput != null) { _durationInput.onEndEdit.AddListener(OnDuration); }
        if (_pingPongToggle != null) { _pingPongToggle.onValueChanged.AddListener(OnPingPong); }
        if (_easingDropdown != null)
        {
            // Option order is the stored easing value: indices 0, 1 and 2 map straight to
            // StateCycler.Easing. OnEasing and RefreshUi both clamp to 0..2, so adding an option
            // means widening those clamps.
            _easingDropdown.ClearOptions();
            _easingDropdown.AddOptions(new List<string>
            {
                ModelViewLocalization.Get("model_editor.states.easing_smooth", "Smooth"),
                ModelViewLocalization.Get("model_editor.states.easing_linear", "Linear"),
                ModelViewLocalization.Get("model_editor.states.easing_easeout", "Ease out")
            });
            _easingDropdown.onValueChanged.AddListener(OnEasing);
        }
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        // Resolved here as well, so the check does not depend on Awake having found the service.
        if (_editor == null) { _editor = EditorServices.Get<RuntimeModelIo>(); }
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null) return false;

        // Only meaningful for Model and Prefab entries.
        SceneObject obj = _editor.Document.FindObject(ctx.Primary);
        if (!(obj is ModelEntry) && !(obj is PrefabEntry)) return false;

        // The section appears only for objects that already carry a StateCycler; it does not offer
        // to add one.
        return ctx.Primary.GetComponent<StateCycler>() != null;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
        // Cleared so Update writes nothing into a state until the user steps or captures on this
        // object.
        _liveState = null;
        _matSyncTimer = 0f;
        // Re-point the shared clip controller at this object so the clip dropdown and the
        // clip-following target reflect it (no-op if the selection has no animation).
        if (_anim != null)
        {
            _anim.SetTargetRoot(_current != null ? _current.transform : null);
        }
        RefreshUi();
    }

    public override void Unbind()
    {
        _current = null;
        _liveState = null;
    }

    // While unlocked, the while-unlocked controls (drag handles, gizmo, sliders, colour pickers)
    // edit the selected object's transform AND materials live without touching the states. Push
    // those edits into the selection state — but ONLY while it's selected and NOT blending, so
    // frame transitions aren't recorded. Idle frames are a cheap comparison.
    private StateCycler.State _liveState;   // the state currently displayed
    private float _matSyncTimer;
    private void Update()
    {
        // In play mode nothing is recorded into the states.
        if (_current == null || PlayModeController.Active) return;

        StateCycler c = _current.GetComponent<StateCycler>();
        StateCycler.State sel = Selected(c);
        // The null check comes first and also covers a missing component, since Selected returns
        // null for it. Requiring sel == _liveState stops writes after a remove or rebind. IsMoving
        // skips blend frames.
        if (sel == null || sel != _liveState || c.IsMoving) return;

        // Transform channel — compare against the state, write back only on a real change.
        if (sel.HasTransform)
        {
            Transform t = _current.transform;
            if (sel.Position != t.localPosition || sel.Rotation != t.localRotation || sel.Scale != t.localScale)
            {
                sel.Position = t.localPosition;
                sel.Rotation = t.localRotation;
                sel.Scale    = t.localScale;
            }
        }

        // Materials channel — not compared per frame (no cheap material hash). Re-sample the
        // renderer's current values a few times a second and store them in the selected state.
        if (sel.HasMaterials)
        {
            // Unscaled time keeps the sync running while the time scale is zero. At 0.5 s that is
            // roughly every 30 frames at 60 fps.
            _matSyncTimer += Time.unscaledDeltaTime;
            if (_matSyncTimer >= 0.5f)
            {
                _matSyncTimer = 0f;
                c.CaptureMaterials(sel, Entry());
            }
        }
    }

    // Channel defaults for new captures; set by the channel toggles.
    private bool _captureTransform = true;
    private bool _captureMaterials = true;

    // ---------- Actions ----------

    private StateCycler Comp(bool create)
    {
        if (_current == null) return null;
        StateCycler c = _current.GetComponent<StateCycler>();
        if (c == null && create) { c = _current.AddComponent<StateCycler>(); }
        return c;
    }

    private StateCycler.State Selected(StateCycler c)
    {
        if (c == null || c.States.Count == 0) return null;
        // Clamped so a stale Index never throws; e.g. Index 5 with 3 states reads state 2.
        return c.States[Mathf.Clamp(c.Index, 0, c.States.Count - 1)];
    }

    private void OnEnabledToggled(bool on)
    {
        // Set while RefreshUi writes the controls, so programmatic updates are not taken as user
        // edits.
        if (_uiLock) { return; }
        if (_current == null) return;
        // Passing true adds the component when it is missing.
        StateCycler cSel = Comp(true);
        if (on)
        {
            // The play toggle is a mutex with selection highlight: turning it ON claims the
            // interaction (turns off the other exclusive behaviours) instead of the usual toggle.
            // RefreshAll, not just the bar: the claimed behaviours are children of this stack, so
            // the stack must rebuild to drop their (now-disabled) sections and pick up any other
            // behaviour's UI. Turning it off is deliberately still a plain toggle, no mutex.
            InteractionExclusivity.RequestEnable(cSel, RefreshAll);
        }
        else
        {
            InteractionEditCommand.Do(_editor, cSel, () => { cSel.enabled = false; });
            RefreshAll();
        }
    }

    private void OnName(string value)
    {
        StateCycler c = Comp(false);
        StateCycler.State s = Selected(c);
        if (c == null || s == null) return;
        InteractionEditCommand.Do(_editor, c, () => s.Name = value);
        RefreshUi();
    }

    private void OnTransformToggled(bool on)
    {
        if (_uiLock) { return; }
        // Stored before the null check, so the toggle also sets the default for the next capture
        // when no state exists.
        _captureTransform = on;
        StateCycler c = Comp(false);
        StateCycler.State s = Selected(c);
        if (c == null || s == null) return;
        InteractionEditCommand.Do(_editor, c, () =>
        {
            s.HasTransform = on;
            if (on)
            {
                // Re-sample so the channel reflects the object as it is now.
                s.Position = _current.transform.localPosition;
                s.Rotation = _current.transform.localRotation;
                s.Scale    = _current.transform.localScale;
            }
        });
        RefreshUi();
    }

    private void OnMaterialsToggled(bool on)
    {
        if (_uiLock) { return; }
        _captureMaterials = on;
        StateCycler c = Comp(false);
        StateCycler.State s = Selected(c);
        if (c == null || s == null) return;
        InteractionEditCommand.Do(_editor, c, () =>
        {
            if (on) { c.CaptureMaterials(s, Entry()); }   // snapshot now, not at the next frame
            else    { s.HasMaterials = false; s.Slots.Clear(); }
        });
        RefreshUi();
    }

    private void OnClip(int index)
    {
        if (_uiLock) { return; }
        StateCycler c = Comp(false);
        StateCycler.State s = Selected(c);
        if (c == null || s == null) return;
        // Dropdown index 0 is "No clip" and maps to an empty clip name.
        string clip = ClipNameAt(index);
        InteractionEditCommand.Do(_editor, c, () => s.Clip = clip);
        RefreshUi();
    }

    private void OnPingPong(bool on)
    {
        if (_uiLock) { return; }
        StateCycler c = Comp(true);
        if (c == null) return;
        InteractionEditCommand.Do(_editor, c, () => c.PingPong = on);
        RefreshUi();
    }

    private void OnEasing(int index)
    {
        if (_uiLock) { return; }
        StateCycler c = Comp(true);
        if (c == null) return;
        // Keeps the stored value within the three easing options.
        InteractionEditCommand.Do(_editor, c, () => c.Easing = Mathf.Clamp(index, 0, 2));
        RefreshUi();
    }

    private void OnDuration(string raw)
    {
        StateCycler c = Comp(true);
        if (c == null) return;
        float v;
        // Invariant culture, so "0.5" parses regardless of system locale. Unparseable text leaves
        // Duration unchanged and RefreshUi writes the stored value back. Negative input becomes 0.
        if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
        {
            InteractionEditCommand.Do(_editor, c, () => c.Duration = Mathf.Max(0f, v));
        }
        RefreshUi();
    }

    // Capture the object's current state and append it as the new last state.
    private void OnCapture()
    {
        StateCycler c = Comp(true);
        if (c == null) return;
        // Read before the command runs, so the clip is the one shown when the button was pressed.
        string clip = _clipDropdown != null ? ClipNameAt(_clipDropdown.value) : "";
        InteractionEditCommand.Do(_editor, c, () =>
        {
            var s = new StateCycler.State
            {
                HasTransform = _captureTransform,
                Position     = _current.transform.localPosition,
                Rotation     = _current.transform.localRotation,
                Scale        = _current.transform.localScale,
                Clip         = clip
            };
            if (_captureMaterials) { c.CaptureMaterials(s, Entry()); }
            c.States.Add(s);
            // The new state becomes the selected one, so the count label and stepping continue
            // from it.
            c.Index = c.States.Count - 1;
        });
        // Set after the command so Update starts syncing edits into the new state.
        _liveState = Selected(c);
        RefreshUi();
        if (_editor != null) { _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.states.status.captured", "Captured state {0}.", c.States.Count)); }
    }

    private void Step(int dir)
    {
        StateCycler c = Comp(false);
        if (c == null || c.States.Count == 0) return;
        // Wraps in both directions; e.g. Index 0, dir -1, 3 states gives (0 - 1 + 3) % 3 = 2.
        c.GoTo((c.Index + dir + c.States.Count) % c.States.Count, _anim);
        _liveState = Selected(c);
        _matSyncTimer = 0f;   // start the idle material-sync delay from this switch
        RefreshUi();
    }

    private void OnRemove()
    {
        StateCycler c = Comp(false);
        if (c == null || c.States.Count == 0) return;
        InteractionEditCommand.Do(_editor, c, () =>
        {
            c.States.RemoveAt(Mathf.Clamp(c.Index, 0, c.States.Count - 1));
            // Index stays within the shrunken list and is 0 when the list is empty; e.g. removing
            // the last of 3 states at Index 2 leaves Index 1.
            c.Index = Mathf.Clamp(c.Index, 0, Mathf.Max(0, c.States.Count - 1));
        });
        _liveState = null;   // the "selected" state changed; nothing is live until the next step or capture
        RefreshUi();
    }

    private ModelEntry Entry()
    {
        return _editor != null ? _editor.Document.FindObject(_current) as ModelEntry : null;
    }

    private string ClipNameAt(int index)
    {
        // Offset by one because option 0 is "No clip". Indices past the clip list also give an
        // empty name.
        if (index <= 0 || _anim == null || !_anim.HasClips) return "";
        int clip = index - 1;
        return clip < _anim.ClipCount ? _anim.GetClipName(clip) : "";
    }

    private int ClipIndexOf(string name)
    {
        // A name not among the current clips shows as "No clip" (0) without changing the stored
        // name.
        if (string.IsNullOrEmpty(name) || _anim == null || !_anim.HasClips) return 0;
        for (int i = 0; i < _anim.ClipCount; i++)
        {
            if (_anim.GetClipName(i) == name) return i + 1;
        }
        return 0;
    }

    private void RefreshAll()
    {
        RefreshUi();
        // The play toggle can claim the interaction (mutex) and disable the other exclusive
        // behaviours — which are children of this same component stack. Only a full inspector
        // rebuild re-evaluates their sections.
        InspectorPanel panel = EditorServices.Get<InspectorPanel>();
        if (panel != null) { panel.RequestRefresh(); }
    }

    private void RefreshUi()
    {
        StateCycler c = Comp(false);
        StateCycler.State sel = Selected(c);
        int count = c != null ? c.States.Count : 0;

        // Any change callback fired while the controls are written returns early on this flag.
        _uiLock = true;
        if (_enabledToggle != null) { _enabledToggle.SetIsOnWithoutNotify(c != null && c.enabled); }
        if (_pingPongToggle != null) { _pingPongToggle.SetIsOnWithoutNotify(c != null && c.PingPong); }
        if (_easingDropdown != null) { _easingDropdown.SetValueWithoutNotify(c != null ? Mathf.Clamp(c.Easing, 0, 2) : 0); }
        // With no state, the channel toggles show the defaults for the next capture.
        if (_transformToggle != null) { _transformToggle.SetIsOnWithoutNotify(sel != null ? sel.HasTransform : _captureTransform); }
        if (_materialsToggle != null) { _materialsToggle.SetIsOnWithoutNotify(sel != null ? sel.HasMaterials : _captureMaterials); }
        if (_clipDropdown != null)
        {
            // None + every clip the animation controller currently exposes.
            // Rebuild only when the list actually changed.
            List<string> names = new List<string> { ModelViewLocalization.Get("model_editor.states.clip_none", "No clip") };
            if (_anim != null && _anim.HasClips) { names.AddRange(_anim.GetClipNamesSnapshot()); }
            // Comparing option texts avoids rebuilding the options on every refresh.
            bool same = _clipDropdown.options.Count == names.Count;
            for (int i = 0; same && i < names.Count; i++) { same = _clipDropdown.options[i].text == names[i]; }
            if (!same)
            {
                _clipDropdown.ClearOptions();
                _clipDropdown.AddOptions(names);
            }
            _clipDropdown.SetValueWithoutNotify(sel != null ? ClipIndexOf(sel.Clip) : 0);
            _clipDropdown.interactable = _anim != null && _anim.HasClips;
        }
        _uiLock = false;
        if (_countLabel != null)
        {
            // Index is shown 1-based; e.g. Index 1 of 3 reads "State 2/3", and a state named Door
            // reads "Door  (State 2/3)".
            string n = count > 0
                ? ModelViewLocalization.Format("model_editor.states.count", "State {0}/{1}", c.Index % Mathf.Max(1, count) + 1, count)
                : ModelViewLocalization.Get("model_editor.states.none", "No states");
            string sn = sel != null ? sel.Name : "";
            _countLabel.text = string.IsNullOrEmpty(sn) ? n : sn + "  (" + n + ")";
        }
        if (_nameInput != null)
        {
            _nameInput.gameObject.SetActive(count > 0);
            // Not overwritten while focused, so text being typed is kept.
            if (sel != null && !_nameInput.isFocused) { _nameInput.SetTextWithoutNotify(sel.Name ?? ""); }
        }
        // Stepping needs at least two states.
        if (_prevButton != null) { _prevButton.gameObject.SetActive(count > 1); }
        if (_nextButton != null) { _nextButton.gameObject.SetActive(count > 1); }
        if (_removeButton != null) { _removeButton.gameObject.SetActive(count > 0); }
        if (_durationInput != null && !_durationInput.isFocused)
        {
            // 0.5 is only the displayed value when the object has no StateCycler.
            _durationInput.SetTextWithoutNotify((c != null ? c.Duration : 0.5f).ToString("0.##", CultureInfo.InvariantCulture));
        }
    }
}
