/*
 * Turns launch problems into warning logs and, when debug output is on, into localized error
 * panels; it can also send the user back to the hub. Both Handle overloads end in the list
 * version. That version logs every issue first, then either returns to the hub at once or, given a
 * panel service, opens one error panel per issue followed by a warning panel whose OK button
 * starts the return. ShowItemLoadIssue reuses that path for a single gallery item failure. All
 * text is looked up in the MainLocalization table through keys chosen by issue type.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public static class ProjectLaunchErrorPresenter
{
    /// <summary>
    /// Every LocalizedString built here points at this table, so each key returned by GetPrimaryKey
    /// and GetAdditionalKey is looked up in it.
    /// </summary>
    private const string Table = "MainLocalization";

    public static void Handle(ProjectLaunchParseResult result)
    {
        // A null result does nothing at all: no logging, no panels and no hub return.
        if (result == null) return;

        Handle(result.Issues, result.DebugLaunchOutput, result.FallbackToHub);
    }

    public static void Handle(IReadOnlyList<ProjectLaunchIssue> issues, bool debugLaunchOutput, bool fallbackToHub)
    {
        // Logging comes before any branch, so issues reach the log even when no panel is shown.
        LogIssues(issues);

        // Without debug output the user sees no panels, and with fallbackToHub the return starts
        // immediately instead of waiting for a button press.
        if (!debugLaunchOutput)
        {
            if (fallbackToHub)
                ReturnToHub();

            return;
        }

        // If no usable PanelService is registered, the flow falls back to the same behaviour as
        // debug output being off.
        if (!ServiceLocator.TryResolve(out PanelService panelService) || panelService == null)
        {
            if (fallbackToHub)
                ReturnToHub();

            return;
        }

        if (issues != null)
        {
            for (int i = 0; i < issues.Count; i++)
            {
                ProjectLaunchIssue issue = issues[i];
                if (issue == null) continue;

                // Opens one panel per non-null issue; the additional message receives the issue
                // detail as its format argument.
                panelService.OpenPanel(new PanelRequest
                {
                    PrimaryMessageLS = Localized(GetPrimaryKey(issue.Type)),
                    AdditionalMessageLS = Localized(GetAdditionalKey(issue.Type), BuildDetail(issue)),
                    IconType = PanelIconType.Error
                });
            }
        }

        if (!fallbackToHub)
            return;

        // This panel is opened after the issue panels, and the hub return runs only from its OK
        // callback, so here the return waits for the user.
        panelService.OpenPanel(new PanelRequest
        {
            PrimaryMessageLS = Localized("launch.error.return_to_hub.primary"),
            AdditionalMessageLS = Localized("launch.error.return_to_hub.additional"),
            OkLocalizationLS = Localized("launch.error.return_to_hub.button"),
            IconType = PanelIconType.Warning,
            OkCallback = ReturnToHub
        });
    }

    public static void ShowItemLoadIssue(string detail, bool debugLaunchOutput)
    {
        // With debug output off this returns before reaching Handle, so the item issue is not even
        // logged.
        if (!debugLaunchOutput)
            return;

        // Passing fallbackToHub as false keeps the user in the current scene after a single item
        // fails.
        Handle(
            new List<ProjectLaunchIssue>
            {
                new ProjectLaunchIssue(ProjectLaunchIssueType.GalleryItemInvalidUrl, detail)
            },
            true,
            false
        );
    }

    private static void LogIssues(IReadOnlyList<ProjectLaunchIssue> issues)
    {
        if (issues == null || issues.Count == 0)
            return;

        for (int i = 0; i < issues.Count; i++)
        {
            ProjectLaunchIssue issue = issues[i];
            if (issue == null) continue;

            Debug.LogWarning($"[Launch] {issue.Type}: {issue.Detail}");
        }
    }

    private static void ReturnToHub()
    {
        // The returned UniTask is not awaited; any exception it raises is passed to
        // Debug.LogException.
        ModelSceneReturner.ReturnFromModelScene().Forget(Debug.LogException);
    }

    private static LocalizedString Localized(string key, params object[] arguments)
    {
        LocalizedString localized = new LocalizedString();
        localized.SetReference(Table, key);

        // Callers without arguments pass an empty params array, so Arguments is left untouched
        // rather than set to an empty array.
        if (arguments != null && arguments.Length > 0)
            localized.Arguments = arguments;

        return localized;
    }

    private static string BuildDetail(ProjectLaunchIssue issue)
    {
        if (!string.IsNullOrWhiteSpace(issue.Detail))
            return issue.Detail;

        // A blank detail becomes the literal "launch", so the formatted additional message never
        // receives an empty argument.
        return "launch";
    }

    private static string GetPrimaryKey(ProjectLaunchIssueType type)
    {
        switch (type)
        {
            case ProjectLaunchIssueType.InvalidJson: return "launch.error.invalid_json.primary";
            case ProjectLaunchIssueType.UnknownClientMode: return "launch.error.unknown_client_mode.primary";
            case ProjectLaunchIssueType.UnknownMenu: return "launch.error.unknown_menu.primary";
            case ProjectLaunchIssueType.UnknownGalleryLoading: return "launch.error.unknown_gallery_loading.primary";
            case ProjectLaunchIssueType.EmptyGallery: return "launch.error.empty_gallery.primary";
            case ProjectLaunchIssueType.GalleryItemMissingUrl: return "launch.error.gallery_item_missing_url.primary";
            case ProjectLaunchIssueType.GalleryItemInvalidUrl: return "launch.error.gallery_item_invalid_url.primary";
            case ProjectLaunchIssueType.UnsupportedModelExtension: return "launch.error.unsupported_model_extension.primary";
            case ProjectLaunchIssueType.ProjectNotFound: return "launch.error.project_not_found.primary";
            case ProjectLaunchIssueType.ProjectHasNoGallery: return "launch.error.project_has_no_gallery.primary";
            // Any issue type not listed here falls back to the missing_target keys.
            default: return "launch.error.missing_target.primary";
        }
    }

    private static string GetAdditionalKey(ProjectLaunchIssueType type)
    {
        switch (type)
        {
            case ProjectLaunchIssueType.InvalidJson: return "launch.error.invalid_json.additional";
            case ProjectLaunchIssueType.UnknownClientMode: return "launch.error.unknown_client_mode.additional";
            case ProjectLaunchIssueType.UnknownMenu: return "launch.error.unknown_menu.additional";
            case ProjectLaunchIssueType.UnknownGalleryLoading: return "launch.error.unknown_gallery_loading.additional";
            case ProjectLaunchIssueType.EmptyGallery: return "launch.error.empty_gallery.additional";
            case ProjectLaunchIssueType.GalleryItemMissingUrl: return "launch.error.gallery_item_missing_url.additional";
            case ProjectLaunchIssueType.GalleryItemInvalidUrl: return "launch.error.gallery_item_invalid_url.additional";
            case ProjectLaunchIssueType.UnsupportedModelExtension: return "launch.error.unsupported_model_extension.additional";
            case ProjectLaunchIssueType.ProjectNotFound: return "launch.error.project_not_found.additional";
            case ProjectLaunchIssueType.ProjectHasNoGallery: return "launch.error.project_has_no_gallery.additional";
            // Mirrors GetPrimaryKey case for case, so the primary and additional texts of a panel
            // always come from the same issue type.
            default: return "launch.error.missing_target.additional";
        }
    }
}
