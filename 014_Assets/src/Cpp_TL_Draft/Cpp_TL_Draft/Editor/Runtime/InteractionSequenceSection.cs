/*
 * Inspector rows that build and browse the step list of an InteractionSequence on the primary
 * selected model or prefab entry. A step is made from the current multi-selection: every other
 * selected object that the document knows becomes a target, stored both by id and by reference.
 * Enable, add step and remove go through InteractionEditCommand.Do, which snapshots the whole
 * component, so each is one undo step; enabling also passes through InteractionExclusivity. Prev
 * and next only move Index, and RefreshUi redraws the counter, the target names and which buttons
 * are visible.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Inspector rows for an InteractionSequence (object context menu): enable, add step from
// the current multi-selection, prev/next/remove step; the info line lists the active
// step's target objects. Structural step edits go through the InteractionEditCommand
// funnel (undoable, like the other component edits).
public class InteractionSequenceSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private Toggle _enabledToggle;
    [SerializeField] private Button _addStepButton;
    [SerializeField] private TMP_Text _countLabel;
    [SerializeField] private Button _prevButton;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _removeButton;
    [SerializeField] private TMP_Text _infoLabel;

    /// <summary>
    /// Object set by Bind and cleared by Unbind; Comp returns null while it is unset.
    /// </summary>
    private GameObject _current;
    private bool _uiLock;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (_enabledToggle != null)
        {
            _enabledToggle.onValueChanged.AddListener(OnEnabledToggled);
        }
        if (_addStepButton != null)
        {
            _addStepButton.onClick.AddListener(OnAddStep);
        }
        if (_prevButton != null)
        {
            _prevButton.onClick.AddListener(() => Step(-1));
        }
        if (_nextButton != null)
        {
            _nextButton.onClick.AddListener(() => Step(1));
        }
        if (_removeButton != null)
        {
            _removeButton.onClick.AddListener(OnRemove);
        }
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null)
        {
            return false;
        }
        SceneObject obj = _editor.Document.FindObject(ctx.Primary);
        if (!(obj is ModelEntry) && !(obj is PrefabEntry))
        {
            return false;
        }
        return ctx.Primary.GetComponent<InteractionSequence>() != null;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
        RefreshUi();
    }

    public override void Unbind()
    {
        _current = null;
    }

    // null when absent; auto-adds on ticking the toggle or adding the first step
    private InteractionSequence Comp(bool create)
    {
        if (_current == null)
        {
            return null;
        }
        InteractionSequence s = _current.GetComponent<InteractionSequence>();
        // Only the toggle and add-step handlers pass create = true; stepping, removal and refresh
        // never add the component.
        if (s == null && create)
        {
            s = _current.AddComponent<InteractionSequence>();
        }
        return s;
    }

    private void OnEnabledToggled(bool on)
    {
        if (_uiLock || _current == null)
        {
            return;
        }
        // The component is added first so there is something to enable; turning it on then goes
        // through the exclusivity check, while turning it off is recorded at once.
        InteractionSequence s = Comp(true);
        if (on)
        {
            InteractionExclusivity.RequestEnable(s, RefreshAll);
            return;
        }
        InteractionEditCommand.Do(_editor, s, () => s.enabled = false);
        RefreshAll();
    }

    // Record a step from the active multi-selection (the other selected objects =
    // targets; the same active-item-last convention the overlay group uses).
    private void OnAddStep()
    {
        if (_current == null || _editor == null)
        {
            return;
        }
        SelectionService sel = _editor.Selection;
        InteractionSequence.Step step = new InteractionSequence.Step();
        if (sel != null)
        {
            // Skips the carrier itself and any selected object the document cannot resolve, so a
            // step holds only resolvable targets, in selection order.
            for (int i = 0; i < sel.Selected.Count; i++)
            {
                GameObject go = sel.Selected[i];
                if (go == null || go == _current)
                {
                    continue;
                }
                SceneObject obj = _editor.Document.FindObject(go);
                if (obj == null)
                {
                    continue;
                }
                step.TargetIds.Add(obj.Id);
                step.Targets.Add(go);
            }
        }
        // With no targets, nothing is recorded and no component is added; the author only gets the
        // hint.
        if (step.Targets.Count == 0)
        {
            _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.sequence.select_hint",
                "Multi-select the target objects TOGETHER with this object (this one last), then Add step."));
            return;
        }
        InteractionSequence s = Comp(true);
        // Adding the step and selecting it happen inside one Do, so undo removes the step and
        // restores the previous Index together.
        InteractionEditCommand.Do(_editor, s, () =>
        {
            s.Steps.Add(step);
            s.Index = s.Steps.Count - 1;
        });
        RefreshUi();
        _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.sequence.status.added",
            "Added step {0} with {1} target(s).", s.Steps.Count, step.Targets.Count));
    }

    private void Step(int dir)
    {
        InteractionSequence s = Comp(false);
        if (s == null || s.Steps.Count == 0)
        {
            return;
        }
        // Wraps in both directions: with 3 steps, Index 0 and dir -1 gives (0 - 1 + 3) % 3 = 2.
        // This writes Index without an undo record, and because Advance adds one before firing,
        // the next runtime click fires the step after the one shown.
        s.Index = (s.Index + dir + s.Steps.Count) % s.Steps.Count;
        RefreshUi();
    }

    private void OnRemove()
    {
        InteractionSequence s = Comp(false);
        if (s == null || s.Steps.Count == 0)
        {
            return;
        }
        // Removes the shown step and pulls Index back into range: with 3 steps and Index 2, step 2
        // is removed and Index becomes 1; removing the only step leaves Index 0 on an empty list.
        InteractionEditCommand.Do(_editor, s, () =>
        {
            s.Steps.RemoveAt(Mathf.Clamp(s.Index, 0, s.Steps.Count - 1));
            s.Index = Mathf.Clamp(s.Index, 0, Mathf.Max(0, s.Steps.Count - 1));
        });
        RefreshUi();
    }

    private void RefreshAll()
    {
        RefreshUi();
        InspectorPanel ip = EditorServices.Get<InspectorPanel>();
        if (ip != null)
        {
            ip.RequestRefresh();
        }
    }

    private void RefreshUi()
    {
        InteractionSequence s = Comp(false);
        int n = s != null ? s.Steps.Count : 0;
        // The lock covers only the toggle write, the one control whose handler edits the
        // component.
        _uiLock = true;
        if (_enabledToggle != null)
        {
            _enabledToggle.SetIsOnWithoutNotify(s != null && s.enabled);
        }
        _uiLock = false;

        if (_countLabel != null)
        {
            // Index can still be -1, its initial value, so it is clamped before display: 2 steps
            // with Index -1 read as Step 1/2.
            _countLabel.text = n > 0
                ? ModelViewLocalization.Format("model_editor.sequence.count", "Step {0}/{1}", Mathf.Clamp(s.Index, 0, n - 1) + 1, n)
                : ModelViewLocalization.Get("model_editor.sequence.none", "No steps");
        }
        if (_infoLabel != null)
        {
            if (n == 0)
            {
                _infoLabel.text = ModelViewLocalization.Get("model_editor.sequence.select_hint",
                    "Multi-select the target objects TOGETHER with this object (this one last), then Add step.");
            }
            else
            {
                InteractionSequence.Step st = s.Steps[Mathf.Clamp(s.Index, 0, n - 1)];
                List<string> names = new List<string>();
                for (int i = 0; i < st.Targets.Count; i++)
                {
                    SceneObject obj = st.Targets[i] != null && _editor != null ? _editor.Document.FindObject(st.Targets[i]) : null;
                    // Prefers the document's display name, then the GameObject name, and shows ?
                    // for a target that is null.
                    names.Add(obj != null ? obj.DisplayName : (st.Targets[i] != null ? st.Targets[i].name : "?"));
                }
                _infoLabel.text = string.Join(", ", names);
            }
        }
        if (_prevButton != null)
        {
            // Prev and next only matter with two or more steps; remove shows with at least one.
            _prevButton.gameObject.SetActive(n > 1);
        }
        if (_nextButton != null)
        {
            _nextButton.gameObject.SetActive(n > 1);
        }
        if (_removeButton != null)
        {
            _removeButton.gameObject.SetActive(n > 0);
        }
    }
}
