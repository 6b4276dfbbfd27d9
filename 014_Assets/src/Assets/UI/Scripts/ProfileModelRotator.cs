/*
 * Spins a target about the world up axis while the user drags horizontally with the left mouse
 * button, starting only when the press lands on a chosen collider, and lets it coast with
 * exponentially decaying speed after release. SetActive gates all of it, and switching it off or
 * disabling the component drops any drag and speed. Presses over UI are ignored, but coasting
 * continues over UI when no drag is in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ProfileModelRotator : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform _target;
    [SerializeField] private Camera _rayCamera;
    [SerializeField] private LayerMask _rayMask = ~0;
    [SerializeField] private Collider _dragCollider;

    [Header("Drag")]
    [SerializeField] private float _dragToDegrees = 0.22f;
    /// <summary>
    /// Share of the gap to the instant velocity closed per 60 Hz frame, in 0..1; larger values
    /// follow the mouse more tightly.
    /// </summary>
    [SerializeField] private float _velocityFollow = 0.35f;

    [Header("Inertia")]
    [SerializeField] private float _damping = 3.5f;
    [SerializeField] private float _stopThresholdDegPerSec = 1.2f;

    private bool _isActive;
    private bool _dragging;
    private float _angularVelocity;
    private Vector3 _prevMousePos;

    public void SetActive(bool active)
    {
        _isActive = active;
        if (!_isActive)
        {
            _dragging = false;
            _angularVelocity = 0f;
        }
    }

    private void Update()
    {
        if (!_isActive || _target == null || _rayCamera == null)
            return;

        // Не вращаем при взаимодействии с UI.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            if (!_dragging)
                ApplyInertia();
            return;
        }

        if (Input.GetMouseButtonDown(0) && IsPointerOnCollider())
        {
            _dragging = true;
            _prevMousePos = Input.mousePosition;
        }

        if (_dragging)
        {
            if (Input.GetMouseButton(0))
            {
                var current = Input.mousePosition;
                var deltaPixels = current.x - _prevMousePos.x;
                _prevMousePos = current;

                // Converts pixels to degrees per second: 10 px at 0.22 over a 1/60 s frame gives
                // 132 deg/s. The floor keeps a zero frame time from dividing by zero.
                float instantVelocity = deltaPixels * _dragToDegrees / Mathf.Max(Time.deltaTime, 0.0001f);
                // The exponent scales the blend to the frame rate: at 60 fps the factor is 0.35,
                // and at 30 fps it is 1 - 0.65^2 = 0.5775, so smoothing per second stays the same.
                _angularVelocity = Mathf.Lerp(_angularVelocity, instantVelocity, 1f - Mathf.Pow(1f - _velocityFollow, Time.deltaTime * 60f));

                float step = _angularVelocity * Time.deltaTime;
                _target.Rotate(Vector3.up, step, Space.World);
            }
            else
            {
                // Release keeps the smoothed velocity, so the following frames coast through
                // ApplyInertia.
                _dragging = false;
            }
            return;
        }

        ApplyInertia();
    }

    private void ApplyInertia()
    {
        // Below the threshold the speed snaps to zero, so the decay does not run on indefinitely.
        if (Mathf.Abs(_angularVelocity) <= _stopThresholdDegPerSec)
        {
            _angularVelocity = 0f;
            return;
        }

        // The decay does not depend on frame rate: with damping 3.5, the speed falls to about 3%
        // after one second.
        float damping = Mathf.Exp(-_damping * Time.deltaTime);
        _angularVelocity *= damping;

        float step = _angularVelocity * Time.deltaTime;
        _target.Rotate(Vector3.up, step, Space.World);
    }

    private bool IsPointerOnCollider()
    {
        if (_dragCollider == null)
            return false;

        var ray = _rayCamera.ScreenPointToRay(Input.mousePosition);
        if (!Physics.Raycast(ray, out var hit, 10000f, _rayMask))
            return false;

        // Only the nearest hit counts, so another collider in front of the drag collider prevents
        // a drag from starting.
        return hit.collider == _dragCollider;
    }

    private void OnDisable()
    {
        _dragging = false;
        _angularVelocity = 0f;
    }
}
