/*
 * Offers a question panel that asks for microphone and camera access, and sequences the permission
 * requests in a coroutine. HandleMobilePermissions returns early unless ToAskPerm is true and at
 * least one of the two permission checks fails. Otherwise it resolves PanelService, fills a
 * PanelRequest with the serialized localized strings and opens it, with Yes wired to
 * RequestPermissions. RequestPermissionsCoroutine requests audio before camera and waits a frame
 * after each request.
 */
using DORVILIN.UI;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class AndroidPermissionsHandler : MonoBehaviour, IServiceEntry
{
    [SerializeField] LocalizedString _mobileRequestsMainDescriptionLS;
    [SerializeField] LocalizedString _mobileRequestsAdditionalDescriptionLS;
    [SerializeField] LocalizedString _mobileRequeststYesButtonLS;
    [SerializeField] LocalizedString _mobileRequeststNoButtonLS;

    Coroutine _permissionRoutine;

    public bool ToAskPerm => false;

    public void HandleMobilePermissions()
    {
        if (!ToAskPerm)
            return;

        bool hasMic = HasAudioPermission();
        bool hasCamera = HasVideoPermission();
        // No panel is shown when both permissions are already held.
        if (hasMic && hasCamera)
            return;

        PanelService panelService = ServiceLocator.Resolve<PanelService>();
        PanelRequest request = new PanelRequest();

        request.PrimaryMessageLS = _mobileRequestsMainDescriptionLS;
        request.AdditionalMessageLS = _mobileRequestsAdditionalDescriptionLS;
        request.IconType = PanelIconType.Question;
        request.YesCallback = RequestPermissions;
        request.YesLocalizationLS = _mobileRequeststYesButtonLS;
        // Declining runs an empty lambda, so no further action follows.
        request.NoCallback = () => { return; };
        request.NoLocalizationLS = _mobileRequeststNoButtonLS;

        panelService.OpenPanel(request);
    }

    public void RequestPermissions()
    {
    }

    public IEnumerator RequestPermissionsCoroutine()
    {
        yield return RequestPermissionAndWait("android.permission.RECORD_AUDIO");
        yield return null;
        yield return RequestPermissionAndWait("android.permission.CAMERA");
        yield return null;

        // Clearing the handle marks that no permission routine is running.
        _permissionRoutine = null;
    }

    public bool HasAudioPermission()
    {
        return true;
    }

    public bool HasVideoPermission()
    {
        return true;
    }


    IEnumerator RequestPermissionAndWait(string permission)
    {
        yield break;
    }
}
