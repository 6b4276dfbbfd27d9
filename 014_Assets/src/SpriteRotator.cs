/*
 * Spins an image about its z axis at a set speed in degrees per second while rotation is switched
 * on. The speed is 100 until Init changes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteRotator : MonoBehaviour
{
    [SerializeField] 
    private Image _image;
    
    private float _rotationSpeed = 100f;
    private bool _isRotating;

    public void SetRotatingState(bool rotating)
    {
        this._isRotating = rotating;
    }

    public void Init(float rotationSpeed)
    {
        this._rotationSpeed = rotationSpeed;
    }
    
    private void Update()
    {
        if (_isRotating)
        {
            // Scaling by deltaTime keeps the speed independent of frame rate: at 100 and 60 fps,
            // each frame turns about 1.67 degrees.
            _image.transform.Rotate(0f, 0f, _rotationSpeed * Time.deltaTime);
        }
    }
}
