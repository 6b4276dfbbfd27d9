/*
 * Shows one project's author and title in the chosen language and forwards clicks on its card
 * button to a caller's callback. It also holds ServerPanelUI lines created from a prefab under
 * _serverLinesParent. InitData must run before AddServerLine and ReloadLayout, since it stores the
 * prefab and the layout's RectTransform that they use.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebModels;
using Object = UnityEngine.Object;

public class ProjectServerPanelUI : MonoBehaviour
{
    private List<ServerPanelUI> _childPanels = new List<ServerPanelUI>();
    [SerializeField] private TextMeshProUGUI _authorText;
    [SerializeField] private TextMeshProUGUI _projectNameText;
    [SerializeField] private Button _cardButton;
    [SerializeField] private VerticalLayoutGroup _verticalLayout;
    [SerializeField] private Transform _serverLinesParent;
    
    private RectTransform _verticalLayoutRectTransform;
    private ServerPanelUI _serverPanelPrefab;

    public void InitData(ProjectDescription projectData, ServerPanelUI serverPanelPrefab, Action onServerPanelButtonClick, bool isEnglish)
    {
        _serverPanelPrefab = serverPanelPrefab;
        _authorText.text = isEnglish ? projectData.AuthorNameEn : projectData.AuthorNameRu;
        _projectNameText.text = isEnglish ? projectData.ProjectTitleEn : projectData.ProjectTitleRu;
        _cardButton.onClick.AddListener(() => onServerPanelButtonClick?.Invoke());
        _verticalLayoutRectTransform = _verticalLayout.gameObject.GetComponent<RectTransform>();
    }
    
    public void ReloadLayout()
    {
        // Marking and then forcing an immediate rebuild gives correct sizes in the same frame,
        // after lines have been added or removed.
        LayoutRebuilder.MarkLayoutForRebuild(_verticalLayoutRectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_verticalLayoutRectTransform);
    }
    
    public void AddServerLine(RoomModel roomModel, Action onJoinButtonClick)
    {
        var serverPanel = Object.Instantiate(_serverPanelPrefab);
        // Each line reads the language from UserSettings when it is created. SetParent with false
        // keeps the prefab's local layout values.
        serverPanel.InitData(roomModel, onJoinButtonClick, ServiceLocator.Resolve<UserSettings>().IsEnglish());
        serverPanel.transform.SetParent(_serverLinesParent, false);
        _childPanels.Add(serverPanel);
    }

    public void RemoveServerLines()
    {
        // Destroys every child of the parent, not only the panels in _childPanels, then empties
        // the list.
        _serverLinesParent.DestroyChildren();
        _childPanels.Clear();
    }

    private void OnDestroy()
    {
        RemoveServerLines();
        _cardButton.onClick.RemoveAllListeners();
    }
}
