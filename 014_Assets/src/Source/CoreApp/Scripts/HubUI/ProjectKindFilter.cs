/*
 * Builds two toggle buttons from a prefab under a root, item 0 for worlds and item 1 for models,
 * and reports which kinds are on as a ProjectKind. Build runs once, on the first OnEnable or the
 * first read of Kind, and only when the root and prefab are set. A click flips its button unless
 * that button is the last one on, then updates sprites and label colours and raises Changed with
 * the new Kind. Labels come from a localisation key with an English fallback. They are redrawn on
 * every language change while the filter is enabled.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Фильтр рядом с поиском: «Миры» и «Модели».
// Две кнопки в ряд, выбраны обе = миры и модели (по умолчанию). Кнопки строятся
// клонированием prefab-а.
public class ProjectKindFilter : MonoBehaviour
{
    // Цвет подписи активной и неактивной кнопки.
    [SerializeField] private Color _onTextColor = Color.black;
    [SerializeField] private Color _offTextColor = Color.white;

    // Нижняя граница ширины кнопки, чтобы кнопки с разными подписями были ровными.
    [SerializeField, Min(0f)] private float _minButtonWidth = 130f;
    [SerializeField] private RectTransform _buttonsRoot;
    [SerializeField] private Button _buttonPrefab;
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    private readonly List<Item> _items = new List<Item>(); // [0] миры, [1] модели
    /// <summary>
    /// Stays true after the first build, so buttons are never added twice. If the root or prefab is
    /// missing it stays false, and Build tries again on the next call.
    /// </summary>
    private bool _built;

    private sealed class Item
    {
        public Button Button;
        public Image Background;
        public TMP_Text Label;
        public string Key;
        public string Fallback;
        /// <summary>
        /// Starts true, so both kinds are on at first.
        /// </summary>
        public bool On = true;
    }

    public event Action<ProjectKind> Changed;

    /// <summary>
    /// Calls Build so a read before OnEnable still sees the buttons. Only one kind on gives that
    /// kind. Both on, or no items at all, gives All: worlds on and models off gives Projects.
    /// </summary>
    public ProjectKind Kind
    {
        get
        {
            Build();
            bool projects = _items.Count > 0 && _items[0].On;
            bool models = _items.Count > 1 && _items[1].On;
            if (projects && !models) return ProjectKind.Projects;
            if (models && !projects) return ProjectKind.Models;
            return ProjectKind.All;
        }
    }

    private UserSettings _userSettings;

    private void OnEnable()
    {
        Build();

        // Подписи обновляются при смене языка.
        if (ServiceLocator.TryResolve(out _userSettings) && _userSettings != null)
            _userSettings.SettingsLanguageButtonChanged += OnLanguageChanged;

        RefreshLabels();
    }

    /// <summary>
    /// Clearing the reference makes each OnEnable resolve UserSettings again, and keeps a later
    /// OnDisable from unsubscribing twice.
    /// </summary>
    private void OnDisable()
    {
        if (_userSettings != null)
            _userSettings.SettingsLanguageButtonChanged -= OnLanguageChanged;
        _userSettings = null;
    }

    private void OnLanguageChanged(string _) => RefreshLabels();

    private void Build()
    {
        if (_built || _buttonsRoot == null || _buttonPrefab == null)
            return;
        _built = true;

        AddItem("hub.filter.world", "World");
        AddItem("hub.filter.model", "Model");
        RefreshVisuals();
    }

    private void AddItem(string key, string fallback)
    {
        // The clone is activated and set to unit scale whatever the prefab's state.
        var button = Instantiate(_buttonPrefab, _buttonsRoot);
        button.gameObject.SetActive(true);
        button.transform.localScale = Vector3.one;

        if (_minButtonWidth > 0f)
        {
            // Общая минимальная ширина для всех кнопок ряда.
            var layout = button.GetComponent<LayoutElement>();
            if (layout == null)
                layout = button.gameObject.AddComponent<LayoutElement>();
            layout.minWidth = _minButtonWidth;
            layout.flexibleWidth = 1f; // кнопки фильтра делят панель поровну
        }

        // Uses the button's targetGraphic when it is an Image, and otherwise an Image on the
        // button itself. The label search includes inactive children.
        var item = new Item
        {
            Button = button,
            Background = button.targetGraphic as Image ?? button.GetComponent<Image>(),
            Label = button.GetComponentInChildren<TMP_Text>(true),
            Key = key,
            Fallback = fallback
        };

        // The index is taken before Add and captured by value, so the first button always toggles
        // item 0 and the second item 1.
        int index = _items.Count;
        button.onClick.AddListener(() => Toggle(index));
        _items.Add(item);
    }

    private void Toggle(int index)
    {
        if (index < 0 || index >= _items.Count)
            return;

        var item = _items[index];
        if (item.On)
        {
            // Нельзя выключить последнюю включённую кнопку.
            int enabled = 0;
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].On) enabled++;
            // With worlds on and models off, clicking worlds counts one enabled item and returns,
            // so neither the visuals nor Changed change.
            if (enabled <= 1)
                return;
        }

        item.On = !item.On;
        RefreshVisuals();
        // Raised after the visuals update, with Kind computed from the new states.
        Changed?.Invoke(Kind);
    }

    private void RefreshLabels()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            if (item.Label != null)
                item.Label.text = ModelViewLocalization.Get(item.Key, item.Fallback);
        }
    }

    private void RefreshVisuals()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            if (item.Background != null)
            {
                var sprite = item.On ? _onSprite : _offSprite;
                // A missing sprite leaves the current one in place. The label colour is still
                // updated.
                if (sprite != null)
                    item.Background.sprite = sprite;
            }
            if (item.Label != null)
                item.Label.color = item.On ? _onTextColor : _offTextColor;
        }

        // Marks the root for a rebuild later rather than rebuilding it now.
        LayoutRebuilder.MarkLayoutForRebuild(_buttonsRoot);
    }
}
