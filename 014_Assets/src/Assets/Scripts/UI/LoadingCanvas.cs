/*
 * Shows a loading overlay that fades in and out. In "long loading" mode it also shows a progress
 * slider, status text, a localized project title, an optional cancel button and a preview model
 * loaded from an asset bundle. Init must run first, since it sets the fade duration and the
 * spinner speed. StartLoadingScreen fades the canvas group from 0 to 1 and fills in the content.
 * StopLoadingScreen resets that content and fades back to 0, then deactivates the canvas object.
 * Cancel requests, from the button or Escape, go to GameEnterController.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine.EventSystems;
using TMPro;
using DORVILIN.Relay.Bootstrap;

public class LoadingCanvas : MonoBehaviour, IServiceEntry
{
    public bool IsLongLoadingActive { get; private set; }

    [SerializeField] private Slider _loadingProgress;
    [SerializeField] private TextMeshProUGUI _loadingText;

    [SerializeField] private TextMeshProUGUI _projectName;
    [SerializeField] private Image _projectImage;
    [SerializeField] private ModelViewer _modelViewer;

    [SerializeField] private SpriteRotator _spriteRotator;
    [SerializeField] private CanvasGroup _loadingCanvasGroup;
    [SerializeField] private Button _cancelButton;
    [SerializeField] private TextMeshProUGUI _cancelButtonText;

    private float _loadingTime;
    private bool _allowCancel = true;
    /// <summary>
    /// Each fade increments this and captures it. A running fade loop stops once its captured value
    /// is stale, so only the newest fade drives alpha or may deactivate the object.
    /// </summary>
    private int _fadeVersion;

    private AssetBundleLoader _assetBundleViewer;

    public void Init(float loadingTime, float rotateSpeed)
    {
        // Seconds used for both fade in and fade out. With 0, the first loop pass gives t =
        // infinity, which Lerp clamps, so alpha jumps to its end value.
        _loadingTime = loadingTime;
        _spriteRotator.Init(rotateSpeed);
    }

    public void StartLoadingScreen(bool isLongLoading = false, Sprite projectImage = null, string displayNameRu = null,
        string displayNameEn = null, string projectId = null, string bundleUrl = null, bool allowCancel = true)
    {
        _spriteRotator.SetRotatingState(true);
        // Forcing alpha to 0 makes the fade in start from transparent even if a fade out was still
        // running; the new fade also stops the old loop.
        _loadingCanvasGroup.alpha = 0f;

        _allowCancel = allowCancel;

        IsLongLoadingActive = isLongLoading;

        SetCanvasAlphaAsync(1f, _loadingTime, true).Forget();
        SetLoadingState(isLongLoading, projectImage, displayNameRu, displayNameEn, projectId, bundleUrl);
    }

    public void StopLoadingScreen()
    {
        IsLongLoadingActive = false;

        SetSliderProgress(0f);
        SetLoadingState(false);
        _projectImage.gameObject.SetActive(false);
        _projectName.gameObject.SetActive(false);
        // Forcing alpha to 1 makes the fade out always start from fully opaque.
        _loadingCanvasGroup.alpha = 1f;
        _spriteRotator.SetRotatingState(false);

        _modelViewer.SetActive(false);

        SetCanvasAlphaAsync(0f, _loadingTime, false).Forget();
    }

    public void CancelLoadingButton()
    {
        // If no GameEnterController is registered, cancelling does nothing.
        if (ServiceLocator.TryResolve<GameEnterController>(out var ctrl))
            ctrl.TryCancelPipeline();
    }
    public void CancelLoadingCanvas()
    {
        SetSliderProgress(0f);
        SetLoadingState(false);

        StopLoadingScreen();
    }
    
    private void Update()
    {
        // Escape only cancels while the overlay is not fully transparent and the cancel button is
        // shown and clickable, which SetLoadingState allows only for a long load with allowCancel.
        if (Input.GetKeyDown(KeyCode.Escape) && _loadingCanvasGroup.alpha != 0 && _cancelButton.IsActive() && _cancelButton.interactable)
        {
            CancelLoadingButton();
        }
    }

    /* ---SETTERS--- */

    public void SetLoadingStateSprite(Sprite projectImage)
    {
        if (projectImage != null)
        {
            _modelViewer.DisplayImage(projectImage);
        }
    }

    public void SetLoadingStateMainText(string projectTextRu, string projectTextEn)
    {
        // There is no fallback to the other language: English selected with an empty English name
        // and a Russian one set hides the title.
        bool isEnglishLanguage = ServiceLocator.Resolve<UserSettings>().IsEnglish();

        if (isEnglishLanguage && !string.IsNullOrEmpty(projectTextEn))
        {
            _projectName.text = projectTextEn;
            _projectName.gameObject.SetActive(true);
        }
        else if (!isEnglishLanguage && !string.IsNullOrEmpty(projectTextRu))
        {
            _projectName.text = projectTextRu;
            _projectName.gameObject.SetActive(true);
        }
        else
        {
            _projectName.gameObject.SetActive(false);
        }
    }

    public void SetSliderProgress(float progress)
    {
        _loadingProgress.value = progress;
    }

    public void SetTextProgress(string progress)
    {
        _loadingText.text = progress;
    }

    /* ---ASYNC--- */

    private async UniTask<GameObject> LoadAssetBundleAsync(string assetBundleUrl, string projectId)
    {
        // Returns null when either argument is empty or the loader yields nothing, which makes the
        // caller show the fallback image.
        if (!string.IsNullOrEmpty(assetBundleUrl) && !string.IsNullOrEmpty(projectId))
        {
            var instance = await _assetBundleViewer.LoadAssetBundle(assetBundleUrl, projectId);
            if (instance != null)
            {
                return instance;
            }
        }

        return null;
    }

    private async void SetLoadingState(bool isLongLoading, Sprite projectImage = null, string projectTextRu = null,
        string projectTextEn = null, string projectId = null, string bundleUrl = null)
    {
        // The cancel button needs both long loading and the allowCancel flag saved by
        // StartLoadingScreen.
        _cancelButton.gameObject.SetActive(isLongLoading && _allowCancel);
        _cancelButton.interactable = isLongLoading && _allowCancel;
        _projectImage.gameObject.SetActive(false);
        _projectName.gameObject.SetActive(false);
        _loadingProgress.gameObject.SetActive(isLongLoading);
        _loadingText.transform.gameObject.SetActive(isLongLoading);

        // Everything is hidden first, so a short load leaves only the spinner and the fade.
        _modelViewer.SetActive(false);

        if (isLongLoading)
        {
            _modelViewer.ResetStatus();
            SetLoadingStateSprite(projectImage);
            SetLoadingStateMainText(projectTextRu, projectTextEn);

            ColorUtility.TryParseHtmlString("#F5F5F5", out var color);
            _cancelButtonText.color = color;

            _cancelButton.onClick.AddListener(() => { CancelLoadingButton(); });

            _projectImage.gameObject.SetActive(false);


            // Created on the first long load and reused after that.
            _assetBundleViewer ??= new AssetBundleLoader();

            var instance = await LoadAssetBundleAsync(bundleUrl, projectId);

            // This runs after the bundle await, so the viewer appears once loading has finished or
            // failed.
            _modelViewer.SetActive(true);

            if (instance != null)
            {
                _modelViewer.ShowModel(instance);
            }
            else
            {
                _modelViewer.ShowFallback(projectImage);
            }

            _modelViewer.SetModelStateActive(instance != null);
            _modelViewer.SetRotationMode(true);
        }
    }

    private async UniTask SetCanvasAlphaAsync(float endAlpha, float duration, bool isOpening)
    {
        int version = ++_fadeVersion;

        if (isOpening) _loadingCanvasGroup.gameObject.SetActive(true);

        // Starting from the current alpha lets an interrupted fade continue from where it is.
        float curAlpha = _loadingCanvasGroup.alpha;

        float timePassed = 0f;

        while (timePassed <= duration && version == _fadeVersion)
        {
            timePassed += Time.deltaTime;
            // Example: duration 0.5, from 0 to 1, at 0.25 s gives t = 0.5 and alpha 0.5. Because
            // the loop runs while timePassed <= duration, the last pass has t >= 1 and reaches
            // endAlpha.
            _loadingCanvasGroup.alpha = Mathf.Lerp(curAlpha, endAlpha, timePassed / duration);
            await UniTask.WaitForEndOfFrame(this);
        }

        if (!isOpening && version == _fadeVersion) _loadingCanvasGroup.gameObject.SetActive(false);
    }
}
