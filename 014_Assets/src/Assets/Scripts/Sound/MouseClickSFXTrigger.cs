/*
 * Plays the button click sound when this object's collider is pressed, fetching the sound manager
 * once.
 */
using UnityEngine;

public class MouseClickSFXTrigger : MonoBehaviour
{
    private SoundManager _soundManager;
    private void OnMouseDown()
    {
        if (_soundManager == null)
            _soundManager = ServiceLocator.Resolve<SoundManager>();
        _soundManager.PlayButtonClickSound();
    }
    
}
