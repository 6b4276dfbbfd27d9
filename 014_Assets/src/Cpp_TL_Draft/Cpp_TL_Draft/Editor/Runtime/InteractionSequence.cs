using System.Collections.Generic;
using UnityEngine;

// Ordered manual triggers: each click advances one step, firing that step's targets
// (StateCycler -> its next state). The step list is edited in the editor by selecting
// the target objects together with the carrier; targets are stored both by id (stable
// across save/reload — what RuntimeModel serializes) and by live reference (resolved at
// load; refreshed at edit time by InteractionSequenceSection).
public class InteractionSequence : MonoBehaviour
{
    [System.Serializable]
    public class Step
    {
        public string Name = "";
        public List<string> TargetIds = new List<string>();
        public List<GameObject> Targets = new List<GameObject>();
    }

    public List<Step> Steps = new List<Step>();
    /// <summary>
    /// -1 means no step has fired yet, so the first Advance lands on step 0.
    /// </summary>
    public int Index = -1;

    // Added via AddComponent (which runs Awake): keep it off until the author toggles it.
    private void Reset()
    {
        enabled = false;
    }

    // Advance to the next step (wrapping) and fire its targets in recorded order.
    public void Advance(ModelAnimationController anim)
    {
        if (Steps.Count == 0)
        {
            return;
        }
        // Wraps around: with 3 steps, index 2 advances to 0.
        Index = (Index + 1) % Steps.Count;
        Step step = Steps[Index];
        for (int i = 0; i < step.Targets.Count; i++)
        {
            // Fires the live references, not TargetIds. Null entries are skipped by Fire.
            Fire(step.Targets[i], anim);
        }
    }

    // One target's single fire: a StateCycler with states advances to its next state.
    public static void Fire(GameObject go, ModelAnimationController anim)
    {
        if (go == null)
        {
            return;
        }
        StateCycler sm = go.GetComponent<StateCycler>();
        // A target without a StateCycler, or with no states, is skipped silently.
        if (sm != null && sm.States.Count > 0)
        {
            sm.Advance(anim);
            return;
        }
    }
}
