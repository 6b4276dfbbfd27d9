/*
 * Plays the button hover sound when the pointer enters this object's collider, fetching the sound
 * manager once.
 */
using UnityEngine;

public class MouseHoverSFXTrigger : MonoBehaviour
{
    private SoundManager _soundManager;
    private void OnMouseEnter()
    {
        if (_soundManager == null)
            _soundManager = ServiceLocator.Resolve<SoundManager>();
        _soundManager.PlayButtonHoverSound();
    }
    
}
