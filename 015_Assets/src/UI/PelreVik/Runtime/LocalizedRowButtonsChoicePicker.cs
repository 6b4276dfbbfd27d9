/*
 * Shows a row of buttons, one spawned from a prefab for each keyed choice, and reports the clicked
 * key through OnChoiceSelected, with the same public calls as the dropdown picker. Init loads the
 * inspector choices and subscribes to locale changes. Each add or clear runs RebuildUI, which
 * destroys the old buttons, spawns new ones, binds their localized captions and restores the
 * selection by key. Selection is shown by swapping each button's sprite and text colour, and
 * optionally its interactability. Caption and selection changes request a layout rebuild of the
 * button root: done at once and optionally again a frame later, or deferred to OnEnable while the
 * object is inactive.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace PelreVik
{
    /// <summary>
    /// Localized row-of-buttons choice picker.
    /// Spawns one button per choice into a root with a LayoutGroup, shows a single
    /// "no content" TMP label when empty. API mirrors LocalizedDropdownChoicePicker.
    /// </summary>
    public class LocalizedRowButtonsChoicePicker : MonoBehaviour, IChoicePicker
    {
        [Serializable]
        public class Choice
        {
            public string Key;
            public LocalizedString Label;
        }

        /// <summary>
        /// Per-button record. It keeps the handlers that ClearSpawned must detach and the prefab's
        /// own sprite, which is used when no selection sprites are set.
        /// </summary>
        private sealed class Spawned
        {
            public string Key;
            public Button Button;
            public Image BackgroundImage;
            public Sprite DefaultSprite;
            public TMP_Text Label;
            public LocalizedString LocalizedLabel;
            public UnityEngine.Events.UnityAction ClickHandler;
            public Action RequestLayoutRebuild;

            /// <summary>
            /// New caption text can change the button's preferred width, so a layout rebuild
            /// follows each update.
            /// </summary>
            public void LabelHandler(string text)
            {
                if (Label != null)
                    Label.text = text ?? "";
                RequestLayoutRebuild?.Invoke();
            }
        }

        [Header("UI")]
        [SerializeField] private RectTransform _buttonsRoot;
        [SerializeField] private Button _buttonPrefab;

        /// <summary>
        /// When above zero, RebuildUI adds or reuses a LayoutElement on each button with this
        /// minWidth and a flexibleWidth of 1.
        /// </summary>
        [Tooltip("Smallest width of every spawned button (0 = the prefab's own). " +
                 "The buttons then grow with the row.")]
        [SerializeField, Min(0f)] private float _minButtonWidth;

        [Tooltip("Keep every label on one line and shrink its font (down to the prefab's " +
                 "min size) so long captions fit the button.")]
        [SerializeField] private bool _fitLabelsToButton;

        [Header("Selection Sprites")]
        [SerializeField] private Sprite _normalSprite;
        [SerializeField] private Sprite _selectedSprite;

        [Header("Text Colors")]
        [SerializeField] private Color _normalTextColor = Color.white;
        [SerializeField] private Color _selectedTextColor = Color.white;

        /// <summary>
        /// When set, the selected button is disabled so it can't be clicked again; otherwise every
        /// button stays interactable.
        /// </summary>
        [Header("Selection")]
        [SerializeField] private bool _selectedIsNotInteractable;

        [Header("Layout Rebuild")]
        [SerializeField] private bool _forceRebuildLayout = true;
        /// <summary>
        /// Adds a second rebuild one frame later through a coroutine. Only one such coroutine is
        /// kept running at a time.
        /// </summary>
        [SerializeField] private bool _forceRebuildNextFrame = true;

        /// <summary>
        /// Chooses between a full RebuildUI and refreshing the existing captions when the locale
        /// changes.
        /// </summary>
        [Header("Locale Change")]
        [SerializeField] private bool _rebuildButtonsOnLocaleChanged;

        [Header("No Content (optional)")]
        [SerializeField] private TextMeshProUGUI _noContentText;
        [SerializeField] private LocalizedString _noContentLabel;

        [Header("Choices")]
        [SerializeField] private List<Choice> _predfinedChoices = new(); // Cant be shown in inspector without it

        private readonly List<Choice> _choices = new();
        /// <summary>
        /// One entry per spawned button. Selection visuals match entries by key, not by index.
        /// </summary>
        private readonly List<Spawned> _spawned = new();
        private Choice _currentChoice;
        private int _currentIndex = -1;
        private bool _hooksInstalled;
        private Coroutine _layoutRebuildRoutine;
        /// <summary>
        /// Set when a layout rebuild was requested while inactive. OnEnable performs it and clears
        /// the flag.
        /// </summary>
        private bool _pendingLayoutRebuild;

        public event Action<string> OnChoiceSelected;

        private void Awake()
        {
            EnsureRootRef();
        }

        // Layout can't be rebuilt while our GameObject is inactive; replay it once we're
        // active again.
        private void OnEnable()
        {
            if (_pendingLayoutRebuild)
            {
                _pendingLayoutRebuild = false;
                ForceLayoutRebuild();
            }
        }

        /// <summary>
        /// Uses this object's own RectTransform when no root is assigned. The child lookup runs
        /// only if that also yields nothing.
        /// </summary>
        private void EnsureRootRef()
        {
            if (_buttonsRoot == null)
                _buttonsRoot = GetComponent<RectTransform>();

            if (_buttonsRoot == null)
                _buttonsRoot = GetComponentInChildren<RectTransform>(true);
        }

        /// <summary>
        /// Resets to the inspector choices, discarding any added since, and subscribes to locale
        /// changes on the first call. The default is selected without raising OnChoiceSelected:
        /// defaultKey if it matches, otherwise the first choice, otherwise the no-content label.
        /// </summary>
        public void Init(string defaultKey = null)
        {
            EnsureRootRef();
            EnsureHooks();

            ClearAllChoicesInternal();

            AddChoicesInternal(_predfinedChoices);
            RebuildUI(keepSelection: true);

            if (!string.IsNullOrWhiteSpace(defaultKey))
                SelectKey(defaultKey, notify: false);

            if (_currentChoice == null)
            {
                if (_choices.Count > 0)
                    SelectIndex(0, notify: false);
                else
                    ShowNoContent();
            }
        }

        /// <summary>
        /// Mevcut seçili Key değerini döner.
        /// </summary>
        public string GetCurrentKey() => _currentChoice?.Key;

        public bool SelectKey(string key) => SelectKey(key, notify: true);

        /// <summary>
        /// Needs only _choices, not spawned buttons, so it works even when the root or prefab is
        /// missing. Matching trims and ignores case, and the first of equal keys wins.
        /// </summary>
        public bool SelectKey(string key, bool notify)
        {
            if (string.IsNullOrWhiteSpace(key) || _choices.Count == 0)
                return false;

            key = key.Trim();

            int index = _choices.FindIndex(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return false;

            SelectIndex(index, notify);
            return true;
        }

        public void SetValueWithoutNotify(string key) => SelectKey(key, notify: false);

        /// <summary>
        /// Birden fazla seçim ekler. Ekledikten sonra UI yeniden çizilir.
        /// </summary>
        public void AddChoices(List<Choice> newChoices)
        {
            if (newChoices == null)
                return;

            AddChoicesInternal(newChoices);
            RebuildUI(keepSelection: true);
        }

        /// <summary>
        /// Tek bir seçim ekler. Funciton should not be used for more than 1 choices, if you intend to use it several times per frame use AddChoices instead for performance.
        /// </summary>
        public void AddChoice(Choice newChoice)
        {
            if (newChoice == null)
                return;
            if (string.IsNullOrWhiteSpace(newChoice.Key))
                return;

            // Triggers a full RebuildUI, which destroys and respawns every button.
            _choices.Add(newChoice);
            RebuildUI(keepSelection: true);
        }

        /// <summary>
        /// Tüm seçimleri kaldırır ve UI'ı temizler.
        /// </summary>
        public void ClearChoices()
        {
            ClearAllChoicesInternal();
            RebuildUI(keepSelection: false);
            ShowNoContent();
        }

        private void AddChoicesInternal(List<Choice> list)
        {
            if (list == null)
                return;

            for (int i = 0; i < list.Count; i++)
            {
                var c = list[i];
                if (c != null && !string.IsNullOrWhiteSpace(c.Key))
                    _choices.Add(c);
            }
        }

        private void EnsureHooks()
        {
            if (_hooksInstalled)
                return;

            _hooksInstalled = true;
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// Leaves the spawned buttons and their label subscriptions in place. The RebuildUI that
        /// follows removes them through ClearSpawned.
        /// </summary>
        private void ClearAllChoicesInternal()
        {
            _choices.Clear();
            _currentChoice = null;
            _currentIndex = -1;
        }

        private void RebuildUI(bool keepSelection)
        {
            EnsureRootRef();

            string currentKey = keepSelection ? GetCurrentKey() : null;

            // Old buttons are removed before any early return, so a missing root or prefab leaves
            // only the no-content label visible.
            ClearSpawned();

            if (_buttonsRoot == null || _buttonPrefab == null)
            {
                ShowNoContent();
                return;
            }

            if (_choices.Count == 0)
            {
                ShowNoContent();
                return;
            }

            // Hide the "no content" label when content exists
            if (_noContentText != null)
                _noContentText.gameObject.SetActive(false);

            // Spawn buttons
            for (int i = 0; i < _choices.Count; i++)
            {
                var c = _choices[i];
                if (c == null || string.IsNullOrWhiteSpace(c.Key))
                    continue;

                // Spawned under the root so the root's layout places it, then forced active and to
                // unit scale whatever the prefab's saved state.
                var btn = Instantiate(_buttonPrefab, _buttonsRoot);
                btn.gameObject.SetActive(true);

                var srect = btn.GetComponent<RectTransform>();
                if (srect != null)
                    srect.localScale = Vector3.one;

                if (_minButtonWidth > 0f)
                {
                    var le = btn.GetComponent<LayoutElement>();
                    if (le == null) le = btn.gameObject.AddComponent<LayoutElement>();
                    le.minWidth = _minButtonWidth;
                    le.flexibleWidth = 1f;
                }

                var text = btn.GetComponentInChildren<TMP_Text>(true);
                if (_fitLabelsToButton && text != null)
                {
                    text.textWrappingMode = TextWrappingModes.NoWrap;
                    text.overflowMode = TextOverflowModes.Ellipsis;
                    text.fontSizeMax = text.fontSize; // ceiling = prefab size; auto-size only shrinks
                    // Auto-sizing then ranges from the prefab's fontSizeMin up to its current
                    // size, with an ellipsis if even the minimum does not fit.
                    text.enableAutoSizing = true;
                }

                // Background image (required for sprite change)
                var bg = btn.targetGraphic as Image;
                // Sprite swaps target the button's target graphic when it is an Image, otherwise
                // an Image on the button object. Without either, only text colour and
                // interactability change.
                if (bg == null)
                    bg = btn.GetComponent<Image>();

                var key = c.Key.Trim();

                var spawned = new Spawned
                {
                    Key = key,
                    Button = btn,
                    Label = text,
                    BackgroundImage = bg,
                    DefaultSprite = bg != null ? bg.sprite : null,
                    LocalizedLabel = c.Label,
                    RequestLayoutRebuild = ForceLayoutRebuild
                };

                // Captures the record, not the loop variable. A click always raises
                // OnChoiceSelected, even for the choice already selected, unless
                // _selectedIsNotInteractable has disabled that button.
                spawned.ClickHandler = () => SelectKey(spawned.Key, notify: true);
                btn.onClick.AddListener(spawned.ClickHandler);

                if (text != null)
                {
                    // Start with key as fallback (avoids invisible buttons if locale isn't ready yet)
                    text.text = key;

                    // If Localized label exists, bind it
                    if (c.Label != null && !c.Label.IsEmpty)
                    {
                        // Bound only when the button has a text component. RefreshString resolves
                        // the current translation so the key fallback is replaced without waiting
                        // for a locale change.
                        c.Label.StringChanged += spawned.LabelHandler;
                        c.Label.RefreshString();
                    }
                }

                _spawned.Add(spawned);
            }

            // Selection
            if (!string.IsNullOrWhiteSpace(currentKey))
            {
                // Restores the previous key silently, or takes the first choice if that key no
                // longer exists.
                if (!SelectKey(currentKey, notify: false))
                {
                    if (_choices.Count > 0)
                        SelectIndex(0, notify: false);
                }
            }
            else
            {
                if (_choices.Count > 0 && _currentChoice == null)
                    SelectIndex(0, notify: false);
            }

            RefreshSelectionVisuals();
            ForceLayoutRebuild();
        }

        /// <summary>
        /// There is no control to sync here, so the selection is shown only through
        /// RefreshSelectionVisuals.
        /// </summary>
        private void SelectIndex(int index, bool notify)
        {
            if (index < 0 || index >= _choices.Count)
                return;

            _currentIndex = index;
            _currentChoice = _choices[index];

            RefreshSelectionVisuals();
            ForceLayoutRebuild();

            if (notify)
                OnChoiceSelected?.Invoke(_currentChoice.Key);
        }

        private void RefreshSelectionVisuals()
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                var e = _spawned[i];

                // Matched by key, ignoring case as SelectKey does.
                bool isSelected = _currentChoice != null &&
                                  string.Equals(e.Key, _currentChoice.Key, StringComparison.OrdinalIgnoreCase);

                // Sprite
                if (e.BackgroundImage != null)
                {
                    if (isSelected)
                    {
                        // Sprite priority when selected: the selected sprite, then the normal
                        // sprite, then the prefab's own. When not selected, the first step is
                        // skipped.
                        if (_selectedSprite != null) e.BackgroundImage.sprite = _selectedSprite;
                        else if (_normalSprite != null) e.BackgroundImage.sprite = _normalSprite;
                        else e.BackgroundImage.sprite = e.DefaultSprite;
                    }
                    else
                    {
                        if (_normalSprite != null) e.BackgroundImage.sprite = _normalSprite;
                        else e.BackgroundImage.sprite = e.DefaultSprite;
                    }
                }

                // Text color
                if (e.Label != null)
                    e.Label.color = isSelected ? _selectedTextColor : _normalTextColor;

                // Optional: selected button becomes non-interactable
                if (e.Button != null)
                {
                    if (_selectedIsNotInteractable)
                        e.Button.interactable = !isSelected;
                    else
                        e.Button.interactable = true;
                }
            }
        }

        /// <summary>
        /// Each call restarts the next-frame coroutine, so a burst of requests within one frame
        /// ends in a single delayed rebuild.
        /// </summary>
        private void ForceLayoutRebuild()
        {
            if (!_forceRebuildLayout || _buttonsRoot == null)
                return;

            // Layout is only rebuilt while this component is enabled and its GameObject is
            // active in the hierarchy, so defer it until then.
            if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            {
                _pendingLayoutRebuild = true; // re-attempted from OnEnable
                return;
            }

            // Immediate rebuild
            LayoutRebuilder.MarkLayoutForRebuild(_buttonsRoot);
            // Flushes pending canvas updates so text sizes are current before the root's layout is
            // recalculated.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_buttonsRoot);

            // Optional: rebuild next frame (helps when fonts/layout update after first frame)
            if (_forceRebuildNextFrame)
            {
                if (_layoutRebuildRoutine != null)
                    StopCoroutine(_layoutRebuildRoutine);

                _layoutRebuildRoutine = StartCoroutine(RebuildLayoutNextFrame());
            }
        }

        private System.Collections.IEnumerator RebuildLayoutNextFrame()
        {
            yield return null; // wait 1 frame

            // Skips the rebuild if the component was disabled, or the root was lost, during the
            // wait.
            if (!isActiveAndEnabled || _buttonsRoot == null)
            {
                _layoutRebuildRoutine = null;
                yield break;
            }

            LayoutRebuilder.MarkLayoutForRebuild(_buttonsRoot);
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_buttonsRoot);

            _layoutRebuildRoutine = null;
        }

        /// <summary>
        /// Does nothing without a no-content text object; otherwise it shows that object and binds
        /// the localized caption.
        /// </summary>
        private void ShowNoContent()
        {
            if (_noContentText == null)
                return;

            _noContentText.gameObject.SetActive(true);

            if (_noContentLabel == null || _noContentLabel.IsEmpty)
            {
                _noContentText.text = "";
                ForceLayoutRebuild();
                return;
            }

            // Avoid duplicate subscription
            _noContentLabel.StringChanged -= OnNoContentChanged;
            _noContentLabel.StringChanged += OnNoContentChanged;
            _noContentLabel.RefreshString();

            ForceLayoutRebuild();
        }

        private void OnNoContentChanged(string value)
        {
            if (_noContentText == null)
                return;

            _noContentText.text = value ?? "";
            ForceLayoutRebuild();
        }

        /// <summary>
        /// With a full rebuild, the selection survives by key. Otherwise each existing caption
        /// re-resolves through its LabelHandler.
        /// </summary>
        private void OnLocaleChanged(Locale _)
        {
            // Option A: rebuild buttons (cheaper code, more allocations; usually fine)
            if (_rebuildButtonsOnLocaleChanged)
            {
                RebuildUI(keepSelection: true);
                return;
            }

            // Option B (default): refresh existing localized strings
            for (int i = 0; i < _spawned.Count; i++)
                _spawned[i].LocalizedLabel?.RefreshString();

            // The no-content caption is refreshed only while its text object is shown.
            if (_noContentText != null && _noContentText.gameObject.activeSelf)
                _noContentLabel?.RefreshString();

            ForceLayoutRebuild();
        }

        /// <summary>
        /// Stops any delayed rebuild, detaches the click and label handlers, then destroys the
        /// button objects. Destroy takes effect at the end of the frame.
        /// </summary>
        private void ClearSpawned()
        {
            if (_layoutRebuildRoutine != null)
            {
                StopCoroutine(_layoutRebuildRoutine);
                _layoutRebuildRoutine = null;
            }

            for (int i = 0; i < _spawned.Count; i++)
            {
                var e = _spawned[i];
                if (e == null)
                    continue;

                if (e.Button != null && e.ClickHandler != null)
                    e.Button.onClick.RemoveListener(e.ClickHandler);

                if (e.LocalizedLabel != null)
                    e.LocalizedLabel.StringChanged -= e.LabelHandler;

                if (e.Button != null)
                    Destroy(e.Button.gameObject);
            }

            _spawned.Clear();
        }

        /// <summary>
        /// Detaches the per-button handlers, the no-content label and the locale subscription, so
        /// no further events reach this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            ClearSpawned();

            if (_noContentLabel != null)
                _noContentLabel.StringChanged -= OnNoContentChanged;

            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }
    }
}
