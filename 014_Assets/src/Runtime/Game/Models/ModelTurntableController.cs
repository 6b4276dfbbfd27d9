/*
 * Rotates an assigned transform about the world up axis each frame at Speed degrees per second,
 * but only while enabled and once SetTargetRoot has given it a target. Init copies the serialized
 * default into the runtime flag. At speed 18 and a 0.5 s frame, each step is 9 degrees.
 */
using UnityEngine;

public class ModelTurntableController : MonoBehaviour
{
    [SerializeField] private bool _enabledByDefault;
    [SerializeField] private float _speed = 18f;

    private Transform _targetRoot;
    private bool _enabledState;

    public bool IsEnabled => _enabledState;
    public float Speed => _speed;

    public void Init()
    {
        _enabledState = _enabledByDefault;
    }

    private void Update()
    {
        if (!_enabledState || _targetRoot == null)
            return;

        _targetRoot.Rotate(Vector3.up * (_speed * Time.deltaTime), Space.World);
    }

    public void SetTargetRoot(Transform targetRoot)
    {
        _targetRoot = targetRoot;
    }

    public void SetEnabled(bool value)
    {
        _enabledState = value;
    }

    public void SetSpeed(float value)
    {
        _speed = value;
    }
}
