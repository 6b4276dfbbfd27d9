/*
 * Creates project cards from a prefab under the grid parent and tracks them by ProjectID so a
 * single card can be removed later. Each card is initialised before it is parented, with the
 * language read from UserSettings at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VikingCrewTools.UI;
using Object = UnityEngine.Object;

public class ProjectsGridController : MonoBehaviour
{
    [SerializeField] private ProjectCardUIGrid _cardPrefab;
    [SerializeField] private Transform _gridParent;
    
    private Dictionary<string, ProjectCardUIGrid> _projectCards = new Dictionary<string, ProjectCardUIGrid>();
    
    public ProjectCardUIGrid CreateCard(ProjectDescription projectDescription, Action onClick)
    {
        var cardView = Object.Instantiate(_cardPrefab);
        var isEnglish = ServiceLocator.Resolve<UserSettings>().IsEnglish();
        cardView.Init(projectDescription, onClick, isEnglish);
        cardView.transform.SetParent(_gridParent, false);
        // A second card for the same ID overwrites the entry, so RemoveCard then destroys only the
        // newest card.
        _projectCards[projectDescription.ProjectID] = cardView;

        return cardView;
    }

    public void RemoveCard(ProjectMark projectMark)
    {
        var projectId = projectMark.Data.ProjectID;
        // A missing ID leaves cardView null, and the method returns without changes.
        _projectCards.TryGetValue(projectId, out var cardView);

        if (cardView == null)
            return;

        Destroy(cardView.gameObject);
        _projectCards.Remove(projectId);
    }
    
    public void ClearGrid()
    {
        _projectCards.Clear();
        // Destroys every child of the grid parent, including objects not tracked in the
        // dictionary.
        _gridParent.DestroyChildren();
    }
}
