using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to any UI element or button to request the hover sound on pointer-enter.
/// </summary>
public class UIHoverSFXTrigger : MonoBehaviour, IPointerEnterHandler
{
    private SoundManager _soundManager;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Resolved lazily on the first hover, so SoundManager only needs to be registered before
        // then.
        if (_soundManager == null)
        {
            _soundManager = ServiceLocator.Resolve<SoundManager>();
        }

        _soundManager.PlayButtonHoverSound();
    }
}
