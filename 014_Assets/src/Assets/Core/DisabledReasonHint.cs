using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Hover tooltip that explains why a control is disabled. Attach to a <see cref="Selectable"/>;
/// the reason is refreshed via the static <see cref="Set"/> helper and the component is added
/// lazily on first use. On <see cref="OnPointerEnter"/> the reason is shown via
/// <see cref="HelpTipView"/> only when the Selectable is non-interactable.
/// </summary>
public class DisabledReasonHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// The target is always the Selectable this component sits on, because Set adds the component
    /// to that same GameObject.
    /// </summary>
    private Selectable _target;
    private string _reason;
    private bool _shown;

    public static void Set(Selectable target, string reason)
    {
        if (target == null)
        {
            return;
        }
        DisabledReasonHint hint = target.GetComponent<DisabledReasonHint>();
        if (hint == null)
        {
            // Clearing a reason never adds a component. A control that never had a reason stays
            // untouched.
            if (string.IsNullOrEmpty(reason))
            {
                return;
            }
            hint = target.gameObject.AddComponent<DisabledReasonHint>();
        }
        hint._target = target;
        hint._reason = reason;
        if (string.IsNullOrEmpty(reason))
        {
            // Clearing the reason also closes a tip this hint opened, so it can't outlive its
            // text.
            hint.HideTip();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A null target still shows the tip. Only an interactable target suppresses it.
        if (string.IsNullOrEmpty(_reason) || (_target != null && _target.IsInteractable()))
        {
            return;
        }
        HelpTipView.Show((RectTransform)transform, _reason);
        _shown = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideTip();
    }

    private void OnDisable()
    {
        HideTip();
    }

    private void HideTip()
    {
        // Only the hint that opened HelpTipView closes it. Exiting or disabling another control
        // leaves a tip owned elsewhere alone.
        if (!_shown)
        {
            return;
        }
        _shown = false;
        HelpTipView.Hide();
    }
}
