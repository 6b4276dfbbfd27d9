/*
 * Drives a TextMeshPro dropdown from a list of keyed choices whose captions come from localized
 * strings, and reports the chosen key through OnChoiceSelected. Init adds the dropdown and locale
 * listeners, reloads the inspector choices and picks a default. Every later add or clear goes
 * through RebuildDropdown, which refills the options and rebinds the labels. Each option first
 * shows its key, and then a Hook for its localized label overwrites that option's text whenever
 * the string resolves. A choice's position in _choices is also its option index, so selection is
 * tracked by index and key together. An empty list shows a single disabled option that carries the
 * no-content label.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace PelreVik
{
    /// <summary>
    /// Lokalize edilmiş dropdown bir choice picker
    /// </summary>
    public class LocalizedDropdownChoicePicker : MonoBehaviour, IChoicePicker
    {
        /// <summary>
        /// One entry: Key identifies it in the API and in events, and Label supplies the caption.
        /// Entries with a blank key are dropped when added.
        /// </summary>
        [Serializable]
        public class Choice
        {
            public string Key;
            public LocalizedString Label;
        }

        [SerializeField] private TMP_Dropdown _dropdown;

        /// <summary>
        /// Caption of the single disabled option shown when there are no choices. An empty
        /// reference leaves that option blank.
        /// </summary>
        [SerializeField] private LocalizedString _noContentLabel;

        /// <summary>
        /// Init loads these after clearing, so any choices added earlier through AddChoices are
        /// discarded by a later Init.
        /// </summary>
        [SerializeField] private List<Choice> _predfinedChoices = new(); // Cant be shown in inspector without it
        /// <summary>
        /// The order here matches the dropdown option order one-to-one, which Hook.OptionIndex and
        /// SelectIndex rely on.
        /// </summary>
        private readonly List<Choice> _choices = new();
        /// <summary>
        /// One subscription per choice with a non-empty label, kept so each can be removed before
        /// the options are rebuilt.
        /// </summary>
        private readonly List<Hook> _hooks = new();
        private Choice _currentChoice;
        private int _currentIndex = -1;
        /// <summary>
        /// Set by the first Init so the listeners are added only once, even if Init runs
        /// repeatedly.
        /// </summary>
        private bool _hooksInstalled;

        public event Action<string> OnChoiceSelected;

        private void Awake()
        {
            EnsureDropdownRef();
        }

        /// <summary>
        /// When none is assigned, falls back to a dropdown on this object, then to one on a child,
        /// including inactive children.
        /// </summary>
        private void EnsureDropdownRef()
        {
            if (_dropdown != null)
                return;

            _dropdown = GetComponent<TMP_Dropdown>();
            if (_dropdown != null)
                return;

            _dropdown = GetComponentInChildren<TMP_Dropdown>(true);
        }

        /// <summary>
        /// User picks raise OnChoiceSelected only after this has run, because the dropdown's
        /// onValueChanged listener is added only here. The default is selected without raising the
        /// event: defaultKey if it matches, otherwise the first choice, or the no-content state
        /// when the list is empty.
        /// </summary>
        public void Init(string defaultKey = null)
        {
            EnsureDropdownRef();
            EnsureHooks();

            ClearAllChoicesInternal();

            AddChoicesInternal(_predfinedChoices);
            RebuildDropdown(keepSelection: true);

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
        /// Trims the key and matches it case-insensitively against the choice keys, taking the
        /// first match; for example " Easy " selects a choice keyed "easy". Returns false and
        /// leaves the selection unchanged for a blank or unknown key, an empty list or a missing
        /// dropdown.
        /// </summary>
        public bool SelectKey(string key, bool notify)
        {
            if (_dropdown == null || _choices.Count == 0 || string.IsNullOrWhiteSpace(key))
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
            RebuildDropdown(keepSelection: true);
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

            // Each call rebuilds every option and label binding, so adding n choices this way
            // rebuilds n times.
            _choices.Add(newChoice);
            RebuildDropdown(keepSelection: true);
        }

        /// <summary>
        /// Tüm seçimleri kaldırır ve UI'ı temizler.
        /// </summary>
        public void ClearChoices()
        {
            ClearAllChoicesInternal();
            RebuildDropdown(keepSelection: false);
            ShowNoContent();
        }

        /// <summary>
        /// Skips null entries and blank keys, so _choices never holds either. Duplicate keys are
        /// kept, and SelectKey then reaches only the first of them.
        /// </summary>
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

        /// <summary>
        /// Subscribes to the dropdown's value changes and to the global locale change; OnDestroy
        /// removes both.
        /// </summary>
        private void EnsureHooks()
        {
            if (_hooksInstalled)
                return;

            _hooksInstalled = true;

            if (_dropdown != null)
                _dropdown.onValueChanged.AddListener(OnDropdownChanged);

            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// Drops the label subscriptions before forgetting the choices, so old labels can no longer
        /// write into the dropdown.
        /// </summary>
        private void ClearAllChoicesInternal()
        {
            UnhookAllOptionLabels();
            UnsubscribeNoContent();

            _choices.Clear();
            _currentChoice = null;
            _currentIndex = -1;
        }

        private void RebuildDropdown(bool keepSelection)
        {
            EnsureDropdownRef();
            if (_dropdown == null)
                return;

            // Captured before the options are cleared so the same key can be selected again
            // afterwards.
            string currentKey = keepSelection ? GetCurrentKey() : null;

            UnhookAllOptionLabels();
            UnsubscribeNoContent();

            _dropdown.ClearOptions();

            if (_choices.Count == 0)
            {
                ShowNoContent();
                return;
            }

            // Re-enables the control, which ShowNoContent disables.
            _dropdown.interactable = true;

            // Önce placeholder option'ları oluştur 
            for (int i = 0; i < _choices.Count; i++)
            {
                // The key serves as a fallback caption, visible until the localized label
                // resolves, or for good if there is none.
                var key = (_choices[i]?.Key ?? "").Trim();
                _dropdown.options.Add(new TMP_Dropdown.OptionData(string.IsNullOrEmpty(key) ? "" : key));
            }

            // Sonra Localized text binding
            for (int i = 0; i < _choices.Count; i++)
            {
                var choice = _choices[i];
                if (choice == null)
                    continue;

                var label = choice.Label;
                if (label == null || label.IsEmpty)
                    continue;

                // The hook writes into option i, which lines up because the loop above added
                // exactly one option per choice.
                var hook = new Hook { LS = label, OptionIndex = i, Dropdown = _dropdown };
                label.StringChanged += hook.Handler;
                _hooks.Add(hook);

                // Requests the current translation so the option gets its localized text now
                // instead of waiting for a locale change.
                label.RefreshString();
            }

            if (!string.IsNullOrWhiteSpace(currentKey))
            {
                // If the previous key is gone, falls back to the first choice. Selection during a
                // rebuild never raises the event.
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

            _dropdown.RefreshShownValue();
        }

        private void SelectIndex(int index, bool notify)
        {
            if (_dropdown == null)
                return;

            if (index < 0 || index >= _choices.Count)
                return;

            _currentIndex = index;
            _currentChoice = _choices[index];

            // Updates the control without firing onValueChanged, which would otherwise re-enter
            // OnDropdownChanged.
            _dropdown.SetValueWithoutNotify(index);
            _dropdown.RefreshShownValue();

            if (notify)
                OnChoiceSelected?.Invoke(_currentChoice.Key);
        }

        /// <summary>
        /// Handles picks made in the dropdown. The option index maps straight to _choices, so range
        /// checks are enough.
        /// </summary>
        private void OnDropdownChanged(int index)
        {
            if (_choices.Count == 0)
                return;

            if (index < 0 || index >= _choices.Count)
                return;

            SelectIndex(index, notify: true);
        }

        /// <summary>
        /// Leaves the dropdown disabled with one blank option at index 0, which the no-content
        /// label fills when it resolves.
        /// </summary>
        private void ShowNoContent()
        {
            EnsureDropdownRef();
            if (_dropdown == null)
                return;

            UnhookAllOptionLabels();
            UnsubscribeNoContent();

            _dropdown.ClearOptions();
            _dropdown.interactable = false;

            _dropdown.options.Add(new TMP_Dropdown.OptionData(""));
            _dropdown.SetValueWithoutNotify(0);

            if (_noContentLabel == null || _noContentLabel.IsEmpty)
            {
                _dropdown.options[0].text = "";
                _dropdown.RefreshShownValue();
                return;
            }

            // This subscription is removed by UnsubscribeNoContent at the next rebuild or clear.
            _noContentLabel.StringChanged += OnNoContentStringChanged;
            _noContentLabel.RefreshString();
        }

        private void OnNoContentStringChanged(string value)
        {
            if (_dropdown == null)
                return;

            if (_dropdown.options.Count == 0)
                return;

            _dropdown.options[0].text = value ?? "";
            _dropdown.RefreshShownValue();
        }

        /// <summary>
        /// Re-resolves every bound label. The no-content label is refreshed only while the list is
        /// empty.
        /// </summary>
        private void OnLocaleChanged(Locale _)
        {
            for (int i = 0; i < _hooks.Count; i++)
                _hooks[i].LS?.RefreshString();

            if (_choices.Count == 0)
                _noContentLabel?.RefreshString();
        }

        private void UnhookAllOptionLabels()
        {
            for (int i = 0; i < _hooks.Count; i++)
            {
                var h = _hooks[i];
                if (h?.LS != null)
                    h.LS.StringChanged -= h.Handler;
            }

            _hooks.Clear();
        }

        private void UnsubscribeNoContent()
        {
            if (_noContentLabel != null)
                _noContentLabel.StringChanged -= OnNoContentStringChanged;
        }

        private void OnDestroy()
        {
            UnhookAllOptionLabels();
            UnsubscribeNoContent();

            if (_dropdown != null)
                _dropdown.onValueChanged.RemoveListener(OnDropdownChanged);

            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        /// <summary>
        /// Binds one LocalizedString to one dropdown option by index. Handler ignores indices that
        /// are no longer in range, for example after the options were cleared.
        /// </summary>
        private class Hook
        {
            public TMP_Dropdown Dropdown;
            public LocalizedString LS;
            public int OptionIndex;

            public void Handler(string text)
            {
                if (Dropdown == null)
                    return;

                if (OptionIndex < 0 || OptionIndex >= Dropdown.options.Count)
                    return;

                Dropdown.options[OptionIndex].text = text ?? "";
                Dropdown.RefreshShownValue();
            }
        }
    }
}
