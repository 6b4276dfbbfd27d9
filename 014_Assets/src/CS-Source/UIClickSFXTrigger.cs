using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to any clickable UI element to play the click sound on pointer-down.
/// </summary>
public class UIClickSFXTrigger : MonoBehaviour, IPointerDownHandler
{
    private SoundManager _soundManager;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Resolved lazily on the first press, so SoundManager only needs to be registered before
        // then.
        if (_soundManager == null)
        {
            _soundManager = ServiceLocator.Resolve<SoundManager>();
        }

        _soundManager.PlayButtonClickSound();
    }
}
