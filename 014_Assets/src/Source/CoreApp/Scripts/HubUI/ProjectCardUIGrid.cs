/*
 * Shows one project as a grid card with a cover image, author and title texts, marks for adult
 * content, open rooms and a remote model, and a frame for the selected card. Each initialised card
 * whose ProjectID is not blank is kept in a static registry keyed by that ID, ignoring case. This
 * lets the static SetSelectedProject and SetRoomsOpenedCount reach every card of a project. Init
 * must run first: it registers the card, subscribes to Changed and, while no cover exists yet, to
 * ThumbnailLoaded, then draws everything. OnDestroy undoes the subscriptions and the registration.
 * The selection is one static ID shared by all cards, and a selected card hides its marks and
 * shows only the frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProjectCardUIGrid : MonoBehaviour
{
    // ===== Serialized =====
    [SerializeField] private Image _cardImage;                 // обложка
    [SerializeField] private GameObject _adultMark;            // метка 18+

    [SerializeField] private GameObject _playersHereMark;      // "Игроки здесь" (комнаты открыты)
    [SerializeField] private GameObject _modelMark;            // "Модель" (HasRemoteModel)
    [SerializeField] private TextMeshProUGUI _modelMarkLabel;  // текст на метке Model (локализация)
    [SerializeField] private GameObject _selectedGameObject;   // рамка выбранной карточки
    [SerializeField] private TextMeshProUGUI _authorText;
    [SerializeField] private TextMeshProUGUI _projectNameText;
    [SerializeField] private Button _cardButton;

    // ===== Runtime =====
    private ProjectDescription _projectDescription;
    /// <summary>
    /// These two flags record which handlers Init attached, so ApplyThumbnailNow and OnDestroy
    /// detach only what was actually attached.
    /// </summary>
    private bool _subscribedThumb;
    private bool _subscribedChanged;
    /// <summary>
    /// HandleAdult creates this once from the image's current material and assigns it back to the
    /// image. Later calls reuse it instead of cloning again.
    /// </summary>
    private Material _instancedAdultMat;       // экземпляр материала для blur 18+
    private bool _isEnglish;

    // ===== Выбор проекта (по ProjectID) =====
    private static string _selectedProjectId;
    /// <summary>
    /// Lists every card per ProjectID. The OrdinalIgnoreCase comparer matches IsSelected, so "abc"
    /// and "ABC" share one list. RegisterCard creates the lists, and UnregisterCard drops a key
    /// once its list is empty. Like _selectedProjectId above, the registry is static, so one
    /// selection spans all cards.
    /// </summary>
    private static readonly Dictionary<string, List<ProjectCardUIGrid>> _registry =
        new Dictionary<string, List<ProjectCardUIGrid>>(StringComparer.OrdinalIgnoreCase);
    

    // =====================================================================
    // PUBLIC API
    // =====================================================================

    public static void SetSelectedProject(string projectId)
    {
        // A null, empty or whitespace ID clears the selection, because IsSelected then returns
        // false for every card.
        _selectedProjectId = string.IsNullOrWhiteSpace(projectId) ? null : projectId;

        // Every registered card is refreshed, not only the new one, because the previously
        // selected card must lose its frame and get its marks back.
        foreach (var kv in _registry)
        {
            var list = kv.Value;
            if (list == null) continue;

            for (int i = 0; i < list.Count; i++)
            {
                var card = list[i];
                if (card == null) continue;

                // Both refreshes are needed: the frame follows the selection, and the marks are
                // hidden only on the selected card.
                card.RefreshSelectionVisual();
                card.RefreshMarksVisibility();
            }
        }
    }

    // Возвращает RectTransform первой живой карточки с заданным ProjectID.
    public static bool TryGetCardRect(string projectId, out RectTransform rect)
    {
        rect = null;

        if (string.IsNullOrWhiteSpace(projectId))
            return false;

        if (!_registry.TryGetValue(projectId, out var list) || list == null)
            return false;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null)
                continue;

            // The first non-null card decides the result. Later cards are not tried, even when
            // this one's transform is not a RectTransform.
            rect = list[i].transform as RectTransform;
            return rect != null;
        }

        return false;
    }

    // Обновляет счётчик открытых комнат у карточек проекта и перерисовывает метки.
    public static void SetRoomsOpenedCount(string projectId, int count)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return;
        if (!_registry.TryGetValue(projectId, out var list) || list == null)
            return;

        for (int i = 0; i < list.Count; i++)
        {
            var card = list[i];
            if (card == null || card._projectDescription == null)
                continue;
            // Each card's description gets the same count. The players-here mark then shows only
            // above zero, so 3 shows it and 0 hides it.
            card._projectDescription.RoomsOpened = count;
            card.RefreshMarksVisibility();
        }
    }

    // =====================================================================
    // LIFECYCLE
    // =====================================================================

    public void Init(ProjectDescription projectDescription, Action onClick, bool isEnglish)
    {
        // Removes the card from the list of the previous description's ID before the field is
        // replaced. A card initialised again with another project therefore moves to the new ID's
        // list.
        UnregisterCard();

        _projectDescription = projectDescription;
        _isEnglish = isEnglish;

        RegisterCard();

        // Draws texts, selection and marks from the new description before the button and events
        // are wired.
        HandleAdult(projectDescription);
        RefreshTexts();
        RefreshSelectionVisual();
        RefreshMarksVisibility();

        // The key is looked up with a fallback chosen by the language flag, English "Model" or
        // Russian otherwise.
        if (_modelMarkLabel != null)
            _modelMarkLabel.text = ModelViewLocalization.Get("hub.card.model", isEnglish ? "Model" : "Модель");

        if (_cardButton != null)
        {
            // Clearing first leaves a single handler after repeated Init calls. The click selects
            // this project before the caller's callback runs, so the callback already sees the new
            // selection.
            _cardButton.onClick.RemoveAllListeners();
            _cardButton.onClick.AddListener(() =>
            {
                if (_projectDescription != null)
                    SetSelectedProject(_projectDescription.ProjectID);

                onClick?.Invoke();
            });
        }

        // Подписка на изменения описания (полезно, если ProjectDescription обновляют асинхронно)
        if (_projectDescription != null)
        {
            _projectDescription.Changed += OnProjectChanged;
            _subscribedChanged = true;

            // Обложка пока не загружена — подписываемся на её появление
            if (_projectDescription.Thumbnail == null && !_projectDescription.IsThumbnailLoaded)
            {
                // Subscribes only when there is neither a sprite nor the loaded flag.
                // ApplyThumbnailNow detaches the handler as soon as a sprite is drawn.
                _projectDescription.ThumbnailLoaded += OnThumbnailLoaded;
                _subscribedThumb = true;
            }
        }

        // Пытаемся отрисовать прямо сейчас (кеш/уже загружено)
        ApplyThumbnailNow();
    }

    /// <summary>
    /// While false, ApplyThumbnailNow does nothing, so a cover that arrives in the meantime is
    /// drawn only after the cover is re-enabled.
    /// </summary>
    private bool _thumbEnabled = true;   // false — обложка скрыта
    /// <summary>
    /// Calls with the current value return at once. Disabling only hides the Image and keeps its
    /// sprite. Enabling redraws from the description, which picks up a cover that arrived while it
    /// was hidden.
    /// </summary>
    public void SetThumbnailEnabled(bool enabled)
    {
        if (_thumbEnabled == enabled) return;
        _thumbEnabled = enabled;

        if (_cardImage == null) return;
        _cardImage.enabled = enabled;
        if (!enabled) return;
        ApplyThumbnailNow();
    }

    // ===== Реестр карточек по ProjectID =====
    private void RegisterCard()
    {
        // Cards without a description or with a blank ID are never registered, so the static
        // ID-based calls skip them.
        if (_projectDescription == null || string.IsNullOrWhiteSpace(_projectDescription.ProjectID))
            return;

        if (!_registry.TryGetValue(_projectDescription.ProjectID, out var list) || list == null)
        {
            list = new List<ProjectCardUIGrid>();
            _registry[_projectDescription.ProjectID] = list;
        }
        // The Contains check keeps a card from being listed twice under the same ID.
        if (!list.Contains(this))
            list.Add(this);
    }

    /// <summary>
    /// Reads the ID from the current _projectDescription, so it must run before that field changes,
    /// as Init does.
    /// </summary>
    private void UnregisterCard()
    {
        if (_projectDescription == null || string.IsNullOrWhiteSpace(_projectDescription.ProjectID))
            return;

        if (_registry.TryGetValue(_projectDescription.ProjectID, out var list) && list != null)
        {
            list.Remove(this);
            // Empty lists are removed, so every key in the registry has at least one entry.
            if (list.Count == 0)
                _registry.Remove(_projectDescription.ProjectID);
        }
    }


    /// <summary>
    /// Events from any other description object are ignored. Otherwise the card redraws texts,
    /// selection, marks, material and cover from the updated data.
    /// </summary>
    private void OnProjectChanged(ProjectDescription d)
    {
        if (_projectDescription == null || d != _projectDescription) return;

        HandleAdult(d);
        RefreshTexts();
        RefreshSelectionVisual();
        RefreshMarksVisibility();
        ApplyThumbnailNow();
    }

    /// <summary>
    /// A null title is shown as empty text.
    /// </summary>
    private void RefreshTexts()
    {
        if (_projectDescription == null) return;

        if (_authorText != null)
            _authorText.text = _projectDescription.GetAllAuthorsDisplayName(_isEnglish);

        if (_projectNameText != null)
            _projectNameText.text = _isEnglish
                ? (_projectDescription.ProjectTitleEn ?? "")
                : (_projectDescription.ProjectTitleRu ?? "");
    }

    private void RefreshMarksVisibility()
    {
        // На выбранной карточке метки скрыты — видна только рамка.
        bool selected = IsSelected();

        // Every mark needs a description and an unselected card. The adult mark follows
        // IsAdultProject and the model mark follows HasRemoteModel.
        if (_adultMark != null)
            _adultMark.SetActive(!selected && _projectDescription != null && _projectDescription.IsAdultProject);

        // "Игроки здесь" — у проекта есть открытые комнаты.
        if (_playersHereMark != null)
            _playersHereMark.SetActive(!selected && _projectDescription != null && _projectDescription.RoomsOpened > 0);

        if (_modelMark != null)
            _modelMark.SetActive(!selected && _projectDescription != null && _projectDescription.HasRemoteModel);
    }

    /// <summary>
    /// The comparison ignores case. A blank selection means no card is selected.
    /// </summary>
    private bool IsSelected()
    {
        return _projectDescription != null
               && !string.IsNullOrWhiteSpace(_selectedProjectId)
               && string.Equals(_projectDescription.ProjectID, _selectedProjectId, StringComparison.OrdinalIgnoreCase);
    }

    private void RefreshSelectionVisual()
    {
        bool selected = IsSelected();

        if (_selectedGameObject != null)
        {
            _selectedGameObject.SetActive(selected);

            // чтобы не мигало при повторных выборах
            _selectedGameObject.transform.localScale = Vector3.one;
        }
    }

    // =====================================================================
    // THUMBNAIL
    // =====================================================================

    private void OnThumbnailLoaded(ProjectDescription d)
    {
        if (_projectDescription == null || d != _projectDescription) return;
        ApplyThumbnailNow();
    }

    /// <summary>
    /// With a sprite, the cover is shown with a plain white tint. Without one, the sprite is
    /// cleared and the alpha set to 0, so the Image draws nothing.
    /// </summary>
    private void ApplyThumbnailNow()
    {
        if (_cardImage == null || _projectDescription == null) return;
        if (!_thumbEnabled) return;

        var sprite = _projectDescription.Thumbnail;
        if (sprite != null)
        {
            _cardImage.sprite = sprite;
            _cardImage.color = Color.white;

            // как только обложка появилась — отписываемся от thumb события
            if (_subscribedThumb)
            {
                _projectDescription.ThumbnailLoaded -= OnThumbnailLoaded;
                _subscribedThumb = false;
            }
        }
        else
        {
            _cardImage.sprite = null;
            _cardImage.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    // =====================================================================
    // ADULT (blur)
    // =====================================================================

    private void HandleAdult(ProjectDescription projectDescription)
    {
        // A null description counts as not adult, which sets the value to 0.
        bool isAdult = projectDescription != null && projectDescription.IsAdultProject;

        if (_cardImage == null)
            return;

        // Лениво клонируем материал, чтобы не менять shared material
        if (_instancedAdultMat == null && _cardImage.material != null)
        {
            // Happens only when the image has a material. Without one, no value is set below.
            _instancedAdultMat = Instantiate(_cardImage.material);
            _cardImage.material = _instancedAdultMat;
        }

        // The value is 1 for adult projects and 0 otherwise, so the same instance is switched back
        // when the card is re-initialised with a non-adult project.
        if (_instancedAdultMat != null)
        {
            // предполагается шейдер блюра через float 0/1
            _instancedAdultMat.SetFloat("_BlurEnabled", isAdult ? 1f : 0f);
        }
    }

    // =====================================================================
    // CLEANUP
    // =====================================================================

    private void OnDestroy()
    {
        // Detaches only the handlers the flags record, then leaves the registry so static calls no
        // longer reach this card.
        if (_projectDescription != null)
        {
            if (_subscribedThumb) _projectDescription.ThumbnailLoaded -= OnThumbnailLoaded;
            if (_subscribedChanged) _projectDescription.Changed -= OnProjectChanged;
        }

        UnregisterCard();

        // Restores the frame's scale to one.
        if (_selectedGameObject != null)
            _selectedGameObject.transform.localScale = Vector3.one;

        if (_cardButton != null)
            _cardButton.onClick.RemoveAllListeners();
    }
}
