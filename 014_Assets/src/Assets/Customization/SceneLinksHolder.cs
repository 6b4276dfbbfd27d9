/*
 * Holds inspector-assigned references to scene objects in one component, reachable through the
 * static Instance that SceneSingleton sets in Awake, so other code can reach them without
 * searching the scene.
 */
using UnityEngine;

/// <summary>
/// Only one may exist per scene; a second copy throws in Awake and Instance stays on the first.
/// </summary>
public class SceneLinksHolder : SceneSingleton<SceneLinksHolder>
{
    [Header("Visual Links")]
    [Space(5)]
    public Navigator navigator;
    public GroupColorsStore groupColorsStore;
    public ProjectsGridView projectsGridView;

    [Header("Canvas contollers")]
    [Space(5)]
    public HubTabsController hubTabsController;
    public ProjectsGridController projectsGridController;
    public ServersListController serversListController;
    public SelectedProjectController selectedProjectController;
    public EnterCodeController enterCodeController;

    [Header("Frontend Links")]
    [Space(5)]
    public DORVILIN.Relay.Bootstrap.RelayFrontend relayFrontend;
    public ProjectsHubManager projectsHubManager;

    [Header("Other Links")]
    [Space(5)]
    public Camera mainCamera;
    public ScreenSpaceOutlineRenderer outlineService;
    public EnterErrorLocalizationService enterErrorLocalizationService;
}
