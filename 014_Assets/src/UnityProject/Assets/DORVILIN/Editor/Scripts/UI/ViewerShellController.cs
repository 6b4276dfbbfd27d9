/*
 * Viewer-mode variant of the compact shell: it resolves environment and camera services, hooks
 * only a fullscreen toggle, and implements reset and the initial swatch sync against the
 * environment and the background panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The viewer-mode compact chrome; its action button toggles Screen.fullScreen.
/// </summary>
public class ViewerShellController : CompactShellBase
{
    [Header("Viewer services")]
    [SerializeField] ModelEnvironmentController _environment;
    [SerializeField] ModelCameraController _cameraController;

    [Header("Viewer action (top-right)")]
    [SerializeField] Button _fullscreenButton;

    protected override void ResolveServices()
    {
        if (_environment == null) _environment = EditorServices.Get<ModelEnvironmentController>();
        if (_cameraController == null) _cameraController = EditorServices.Get<ModelCameraController>();
    }

    protected override void HookActions()
    {
        Hook(_fullscreenButton, OnFullscreenClicked);
    }

    protected override void UnhookActions()
    {
        Unhook(_fullscreenButton);
    }

    /// <summary>
    /// Environment defaults are applied before the background panel restores the launch sky, so
    /// RestoreOriginalSky's skybox index and tint replace the default skybox. The light swatch is
    /// pushed last.
    /// </summary>
    protected override void DoReset()
    {
        SetToolNone();
        if (_environment != null)
        {
            _environment.ApplyLightDefaults();
            _environment.ApplySkyboxDefaults();
        }

        // If the base class's background panel has no ViewerBackgroundPanel, the sky stays at the
        // environment defaults.
        var bg = BackgroundPanel != null ? BackgroundPanel.GetComponent<ViewerBackgroundPanel>() : null;
        if (bg != null) bg.RestoreOriginalSky();
        if (_cameraController != null) _cameraController.ResetView();
        RefreshPanels();
        // Push the light defaults (the background one was synced just above).
        if (_environment != null) SetLightSwatch(_environment.GetDirectionalLightColor());
    }

    // The background swatch comes from the background panel's launch colour.
    protected override void SyncInitialSwatches()
    {
        var bg = BackgroundPanel != null ? BackgroundPanel.GetComponent<ViewerBackgroundPanel>() : null;
        // Reading CurrentColor resolves the launch colour lazily if that has not happened yet.
        if (bg != null) SetBackgroundSwatch(bg.CurrentColor);
        if (_environment != null) SetLightSwatch(_environment.GetDirectionalLightColor());
    }

    private void OnFullscreenClicked()
    {
        DisarmReset();
        Screen.fullScreen = !Screen.fullScreen;
    }
}
