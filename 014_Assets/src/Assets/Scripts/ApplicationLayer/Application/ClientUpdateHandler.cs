/*
 * Checks whether the running client version differs from the latest one the backend reports and,
 * if so, offers a download through a panel. CheckForUpdate blocks overlapping runs and waits a
 * short delay. CheckInternal then fetches the latest version and URL, replaces blank values with
 * inspector fallbacks, compares the result with the current version and calls OpenPanel on any
 * mismatch. One CancellationTokenSource is shared between a check and OnDestroy, which cancels it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using MyBox;
using TMPro;
using UnityEngine;

public class ClientUpdateHandler : MonoBehaviour, IServiceEntry
{
    [Header("Fallback (used if backend errors / empty)")]
    [SerializeField] private string _fallbackLatestVersion = "1.0";
    [SerializeField] private string _fallbackDownloadUrl = "https://downloads.example/client";

    [Header("Behavior")]
    [SerializeField] private bool _autoCheckOnStart = true;
    [SerializeField, Min(0f)] private float _startDelaySec = 0.2f;

    [Header("Panel Localization (can use {0}=current, {1}=latest)")]
    [SerializeField] private UnityEngine.Localization.LocalizedString _updateMainDescriptionLS;
    [SerializeField] private UnityEngine.Localization.LocalizedString _updateAdditionalDescriptionLS;
    [SerializeField] private UnityEngine.Localization.LocalizedString _yesButtonLS;
    [SerializeField] private UnityEngine.Localization.LocalizedString _noButtonLS;

    CancellationTokenSource _cts;
    bool _checking;

    public async UniTask CheckForUpdate()
    {
        // A call made while a check is in progress returns at once instead of waiting for it.
        if (_checking) return;
        _checking = true;

        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        try
        {
            if (_startDelaySec > 0f)
                await UniTask.Delay(TimeSpan.FromSeconds(_startDelaySec), cancellationToken: _cts.Token);

            await CheckInternal(_cts.Token);
        }
        finally
        {
            // Cleared in finally so that a cancelled delay, whose exception still reaches the
            // caller, does not block later checks.
            _checking = false;
        }
    }

    async UniTask CheckInternal(CancellationToken token)
    {
        string current = GetCurrentAppVersion();

        WebModels.ClientInfo info = null;

        // get latest client info from backend
        try
        {
            if (RoomServiceWrapper.IsInitialized)
                info = await RoomServiceWrapper.GetClientInfoForCurrentPlatform(token);
        }
        catch (Exception e)
        {
            // Any failure, including cancellation of the request, is only logged; info stays null
            // and the fallbacks below are used.
            Debug.LogError(e.ToString());
        }

        string latest = info != null ? info.version : null;
        string downloadUrl = info != null ? info.downloadUrl : null;

        if (string.IsNullOrWhiteSpace(latest)) latest = _fallbackLatestVersion;
        if (string.IsNullOrWhiteSpace(downloadUrl)) downloadUrl = _fallbackDownloadUrl;

        // invalid state
        if (string.IsNullOrWhiteSpace(latest) || string.IsNullOrWhiteSpace(downloadUrl))
            return;

        // equal versions, don't need to update
        if (EqualsVersion(current, latest)) return;

        OpenPanel(current, latest, downloadUrl);
    }

    void OpenPanel(string current, string latest, string downloadUrl)
    {
        PanelService panel = ServiceLocator.Resolve<PanelService>();
        if (panel == null) return;

        // Fills the {0} and {1} placeholders with the current and latest versions.
        _updateMainDescriptionLS.Arguments = new object[] { current, latest };
        _updateAdditionalDescriptionLS.Arguments = new object[] { current, latest };

        PanelRequest req = new PanelRequest
        {
            PrimaryMessageLS = _updateMainDescriptionLS,
            AdditionalMessageLS = _updateAdditionalDescriptionLS,
            IconType = PanelIconType.Question,
            YesCallback = () => Application.OpenURL(downloadUrl),
            YesLocalizationLS = _yesButtonLS,
            NoCallback = () => { },
            NoLocalizationLS = _noButtonLS,
        };

        panel.OpenPanel(req);
    }

    string GetCurrentAppVersion()
    {
        // Prefer your AppState.Version if it's the source of truth in your project
        try
        {
            var appState = ServiceLocator.Resolve<AppState>();
            if (appState != null && !string.IsNullOrWhiteSpace(appState.Version))
                return appState.Version;
        }
        catch { /* ignore and fallback */ }

        return Application.version;
    }

    bool EqualsVersion(string a, string b)
    {
        // Null becomes empty and both sides are trimmed before an ordinal, case-insensitive
        // comparison.
        a = (a ?? "").Trim();
        b = (b ?? "").Trim();
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    void OnDestroy()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
