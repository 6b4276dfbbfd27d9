using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// RETURN button: load-back to the Hub through the single send-back entry.
/// </summary>
public class EditorReturnToHubButton : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Button _button;

    private void OnEnable()
    {
        if (_button == null) _button = GetComponent<UnityEngine.UI.Button>();
        if (_button != null)
        {
            // Removing first keeps repeated OnEnable calls from registering OnClick twice.
            _button.onClick.RemoveListener(OnClick);
            _button.onClick.AddListener(OnClick);
        }
        // Visibility is decided only when the component is enabled, not on every frame.
        ApplyVisibility();
    }

    /// <summary>
    /// Hidden inside a model session opened from outside the hub, which owns its own
    /// return control; shown when there is no current request or it is a hub session.
    /// </summary>
    private void ApplyVisibility()
    {
        bool show = true;
        try
        {
            var enter = ServiceLocator.Resolve<ModelEnterController>();
            var req = enter != null ? enter.CurrentRequest : null;
            show = req == null || req.SessionKind == SessionKind.Hub;
        }
        catch { }
        if (_button != null && _button.gameObject.activeSelf != show)
            _button.gameObject.SetActive(show);
    }

    private void OnDisable()
    {
        if (_button != null) _button.onClick.RemoveListener(OnClick);
    }

    private void OnClick() => ModelSceneReturner.ReturnFromModelScene().Forget();
}
