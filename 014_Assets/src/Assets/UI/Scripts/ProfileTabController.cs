/*
 * Switches the scene between a graph view and a profile view, where a 3D model can be rotated and
 * recolored and a nickname edited, and animates the transition with DOTween. Awake resolves
 * UserSettings and hands it to the color buttons, whose initial selection calls back into
 * OnColorSelected and tints the model. It then wires the nickname field and forces the closed
 * state. Open and Close are guarded by _isOpen, and each kills any sequence still running; the
 * profile UI becomes interactive only when the enter tween finishes, and the graph objects return
 * only when the exit tween finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ProfileTabController : MonoBehaviour
{
    [Header("3D Switching")]
    [SerializeField] private GameObject _graphCameraRoot;
    [SerializeField] private GameObject _profileCameraRoot;
    [SerializeField] private GameObject _profileModelRoot;
    [SerializeField] private GameObject _graphRoot;

    [Header("Profile UI")]
    [SerializeField] private CanvasGroup _profileCanvasGroup;
    [SerializeField] private TMP_InputField _nicknameInput;

    [Header("Enter/Exit Tweens")]
    [SerializeField] private Transform _modelScaleTarget;
    [SerializeField] private float _enterScaleDuration = 0.35f;
    [SerializeField] private float _enterFadeDuration = 0.22f;
    [SerializeField] private float _exitScaleDuration = 0.18f;
    [SerializeField] private float _exitFadeDuration = 0.14f;

    [Header("Rotation")]
    [SerializeField] private ProfileModelRotator _modelRotator;

    [Header("Color Buttons")]
    [SerializeField] private ProfileColorButtonsController _colorButtonsController;

    [Header("Apply Color Targets")]
    [SerializeField] private string _colorPropertyName = "_Color";
    [SerializeField] private bool _useMaterialPropertyBlock = true;
    [SerializeField] private List<Renderer> _renderersToTint = new();
    /// <summary>
    /// Used only when _useMaterialPropertyBlock is false.
    /// </summary>
    [SerializeField] private List<Material> _materialsToTint = new();

    private UserSettings _userSettings;
    private Sequence _enterSeq;
    private Sequence _exitSeq;
    /// <summary>
    /// Guards Open and Close so that repeated calls do not restart the tweens.
    /// </summary>
    private bool _isOpen;

    private void Awake()
    {
        _userSettings = ServiceLocator.Resolve<UserSettings>();

        if (_colorButtonsController != null)
            _colorButtonsController.Init(_userSettings, OnColorSelected);

        if (_nicknameInput != null)
        {
            // Runtime listeners are cleared before adding, so each handler is registered once.
            _nicknameInput.onValueChanged.RemoveAllListeners();
            _nicknameInput.onEndEdit.RemoveAllListeners();
            _nicknameInput.onValueChanged.AddListener(OnNicknameChanged);
            // The nickname is saved on every keystroke and again when editing ends.
            _nicknameInput.onEndEdit.AddListener(OnNicknameChanged);
        }

        ForceClosedState();
    }

    public void Open()
    {
        if (_isOpen)
            return;

        _isOpen = true;
        // Kill(false) stops a sequence without completing it, so an interrupted Close never runs
        // its callback that would hide the profile and show the graph again.
        _exitSeq?.Kill(false);
        _enterSeq?.Kill(false);

        if (_graphRoot != null)
            _graphRoot.SetActive(false);

        if (_graphCameraRoot != null)
            _graphCameraRoot.SetActive(false);

        if (_profileCameraRoot != null)
            _profileCameraRoot.SetActive(true);

        if (_profileModelRoot != null)
            _profileModelRoot.SetActive(true);

        if (_modelRotator != null)
            _modelRotator.SetActive(true);

        // The model starts at zero scale and the canvas starts transparent and non-interactive;
        // the sequence below grows and fades them in.
        if (_modelScaleTarget != null)
            _modelScaleTarget.localScale = Vector3.zero;

        if (_profileCanvasGroup != null)
        {
            _profileCanvasGroup.gameObject.SetActive(true);
            _profileCanvasGroup.alpha = 0f;
            _profileCanvasGroup.interactable = false;
            _profileCanvasGroup.blocksRaycasts = false;
        }

        // Runs before the tween, so the field and color are current when the panel appears.
        SyncFromSettings();

        _enterSeq = DOTween.Sequence();
        _enterSeq.SetAutoKill(true);

        if (_modelScaleTarget != null)
            _enterSeq.Join(_modelScaleTarget.DOScale(1f, Mathf.Max(0.01f, _enterScaleDuration))
                .SetEase(Ease.OutBack));

        if (_profileCanvasGroup != null)
            _enterSeq.Join(_profileCanvasGroup.DOFade(1f, Mathf.Max(0.01f, _enterFadeDuration))
                .SetEase(Ease.OutQuad));

        // Input is enabled only once the enter animation ends, so clicks during the fade are not
        // taken.
        _enterSeq.OnComplete(() =>
        {
            if (_profileCanvasGroup != null)
            {
                _profileCanvasGroup.interactable = true;
                _profileCanvasGroup.blocksRaycasts = true;
            }
        });

        _enterSeq.Pause();
        _enterSeq.Play();
    }

    public void Close()
    {
        if (!_isOpen)
            return;

        _isOpen = false;
        // Killing the enter sequence skips its completion, so the canvas cannot become interactive
        // again after Close.
        _enterSeq?.Kill(false);
        _exitSeq?.Kill(false);

        // Rotation and input stop at once while the view animates out.
        if (_modelRotator != null)
            _modelRotator.SetActive(false);

        if (_profileCanvasGroup != null)
        {
            _profileCanvasGroup.interactable = false;
            _profileCanvasGroup.blocksRaycasts = false;
        }

        _exitSeq = DOTween.Sequence();
        _exitSeq.SetAutoKill(true);

        if (_profileCanvasGroup != null)
            _exitSeq.Join(_profileCanvasGroup.DOFade(0f, Mathf.Max(0.01f, _exitFadeDuration))
                .SetEase(Ease.InQuad));

        if (_modelScaleTarget != null)
            _exitSeq.Join(_modelScaleTarget.DOScale(0f, Mathf.Max(0.01f, _exitScaleDuration))
                .SetEase(Ease.InBack));

        // The profile objects are switched off and the graph restored only when the exit finishes;
        // an Open before then kills this sequence, and the swap does not happen.
        _exitSeq.OnComplete(() =>
        {
            if (_profileCanvasGroup != null)
                _profileCanvasGroup.gameObject.SetActive(false);

            if (_profileCameraRoot != null)
                _profileCameraRoot.SetActive(false);

            if (_profileModelRoot != null)
                _profileModelRoot.SetActive(false);

            if (_graphCameraRoot != null)
                _graphCameraRoot.SetActive(true);

            if (_graphRoot != null)
                _graphRoot.SetActive(true);
        });

        _exitSeq.Pause();
        _exitSeq.Play();
    }

    private void SyncFromSettings()
    {
        if (_userSettings == null)
            _userSettings = ServiceLocator.Resolve<UserSettings>();

        // Setting the text without notify does not call OnNicknameChanged, so loading does not
        // write the same value back.
        if (_nicknameInput != null)
            _nicknameInput.SetTextWithoutNotify(_userSettings.GetNicknamePrefs());

        // When the button controller is present, restoring its selection triggers OnColorSelected,
        // which applies the color; otherwise the saved color is applied directly.
        if (_colorButtonsController != null)
        {
            string selectedKey = _userSettings.GetCustomizationColorKey();
            _colorButtonsController.ApplySelectionFromSave(selectedKey, immediate: true);
        }
        else
        {
            ApplyColor(_userSettings.GetCustomizationColor());
        }
    }

    private void OnNicknameChanged(string value)
    {
        if (_userSettings == null)
            return;

        _userSettings.SetNicknamePrefs(value);
    }

    /// <summary>
    /// Called by the button controller after it has already stored the key and color.
    /// </summary>
    private void OnColorSelected(string key, Color color)
    {
        if (_userSettings != null)
        {
            _userSettings.SetCustomizationColorKey(key);
            _userSettings.SetCustomizationColor(color);
        }

        ApplyColor(color);
    }

    private void ApplyColor(Color color)
    {
        // Property blocks tint each renderer without creating material instances; _materialsToTint
        // is not used on this path.
        if (_useMaterialPropertyBlock)
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            for (int i = 0; i < _renderersToTint.Count; i++)
            {
                Renderer rend = _renderersToTint[i];
                if (rend == null)
                    continue;

                // Reading the renderer's current block first keeps its other overrides, and the
                // same block object is refilled for each renderer.
                rend.GetPropertyBlock(block);
                block.SetColor(_colorPropertyName, color);
                rend.SetPropertyBlock(block);
            }

            return;
        }

        for (int i = 0; i < _materialsToTint.Count; i++)
        {
            // These are referenced material assets, so the change reaches every renderer that uses
            // them.
            Material mat = _materialsToTint[i];
            if (mat == null)
                continue;

            // Falls back to Material.color when the named property is missing.
            if (mat.HasProperty(_colorPropertyName))
                mat.SetColor(_colorPropertyName, color);
            else
                mat.color = color;
        }

        for (int i = 0; i < _renderersToTint.Count; i++)
        {
            Renderer rend = _renderersToTint[i];
            if (rend == null)
                continue;

            // Renderer.materials returns per-renderer material instances and creates them on first
            // access, so this tints only this renderer.
            Material[] mats = rend.materials;
            for (int j = 0; j < mats.Length; j++)
            {
                Material mat = mats[j];
                if (mat == null)
                    continue;

                if (mat.HasProperty(_colorPropertyName))
                    mat.SetColor(_colorPropertyName, color);
                else
                    mat.color = color;
            }
        }
    }

    /// <summary>
    /// Resets to the hidden profile state without animation; the graph roots are left as they are.
    /// </summary>
    private void ForceClosedState()
    {
        _isOpen = false;

        if (_profileCanvasGroup != null)
        {
            _profileCanvasGroup.alpha = 0f;
            _profileCanvasGroup.interactable = false;
            _profileCanvasGroup.blocksRaycasts = false;
            _profileCanvasGroup.gameObject.SetActive(false);
        }

        if (_profileCameraRoot != null)
            _profileCameraRoot.SetActive(false);

        if (_profileModelRoot != null)
            _profileModelRoot.SetActive(false);

        if (_modelScaleTarget != null)
            _modelScaleTarget.localScale = Vector3.zero;

        if (_modelRotator != null)
            _modelRotator.SetActive(false);
    }

    private void OnDestroy()
    {
        // Kill(false) drops pending completion callbacks, so they do not run against this
        // destroyed object.
        _enterSeq?.Kill(false);
        _exitSeq?.Kill(false);

        if (_nicknameInput != null)
        {
            _nicknameInput.onValueChanged.RemoveAllListeners();
            _nicknameInput.onEndEdit.RemoveAllListeners();
        }
    }
}
