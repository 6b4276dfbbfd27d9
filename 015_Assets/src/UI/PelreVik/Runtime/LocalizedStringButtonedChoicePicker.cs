/*
 * Shows one keyed choice at a time in a TextMeshPro label, with left and right buttons to cycle
 * through the choices and text resolved through Unity Localization. Init must run first. It
 * installs the button and locale hooks once, rebuilds the runtime list from the Inspector list,
 * then selects the default key or index 0 without raising the event. Every selection passes
 * through SelectIndex, which moves the StringChanged subscription from the old choice's label to
 * the new one. When no choice is shown, a no-content localized string writes the label instead.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PelreVik
{
    public class LocalizedStringButtonedChoicePicker : MonoBehaviour, IChoicePicker
    {
        /// <summary>
        /// Copied into _choices on every Init. It is only read, never modified.
        /// </summary>
        [SerializeField] private List<Choice> _predfinedChoices = new List<Choice>();
        
        [SerializeField] private TextMeshProUGUI _contentName;
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;

        [SerializeField] private LocalizedString _noContentLabel;

        // Runtime: only this list is used by AddChoice/AddChoices
        private readonly List<Choice> _choices = new List<Choice>();

        /// <summary>
        /// -1 together with a null _currentChoice means nothing is selected.
        /// ClearAllChoicesInternal resets both, and SelectIndex sets both to a valid entry.
        /// </summary>
        private Choice _currentChoice;
        private int _currentIndex = -1;

        /// <summary>
        /// Keeps repeated Init calls from stacking duplicate button and locale listeners.
        /// </summary>
        private bool _hooksInstalled;
        public event Action<string> OnChoiceSelected;
        
        public void Init(string defaultKey = null)
        {
            EnsureHooks();

            // Reset manager state fully.
            ClearAllChoicesInternal();

            // Feed the manager with the Inspector-configured predefined choices.
            AddChoices(_predfinedChoices);

            if (!string.IsNullOrEmpty(defaultKey))
            {
                SelectKey(defaultKey, notify: false);
            }
            
            // Falls back to the first choice when no default key was given or it matched nothing.
            // Example: with choices [a, b] and defaultKey "c", SelectKey fails, so "a" is shown
            // and no event fires.
            if (_currentChoice == null)
            {
                if (_choices.Count > 0)
                {
                    SelectIndex(0, notify: false);
                }
                else
                {
                    ShowNoContent();
                }
            }
        }

        public string GetCurrentKey()
        {
            return _currentChoice?.Key;
        }

        public bool SelectKey(string key)
        {
            return SelectKey(key, notify: true);
        }

        public bool SelectKey(string key, bool notify)
        {
            if (string.IsNullOrWhiteSpace(key)) return false;
            if (_choices.Count == 0) return false;

            key = key.Trim(); // keys are compared case-insensitively

            // The first case-insensitive match wins. With duplicate keys, later entries can't be
            // reached by key, although the buttons still cycle through them. Only the argument is
            // trimmed; stored keys are compared as they are.
            int idx = _choices.FindIndex(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
            if (idx < 0) return false;

            SelectIndex(idx, notify);
            return true;
        }
        
        public void SetValueWithoutNotify(string key)
        {
            SelectKey(key, false);
        }
        
        /// <summary>
        /// Appends without clearing or selecting anything. Choices added after Init stay unselected
        /// until a button press or SelectKey reaches them.
        /// </summary>
        public void AddChoices(List<Choice> newChoices)
        {
            if (newChoices == null) return;
            foreach (var c in newChoices)
                AddChoice(c);
            if (_choices.Count == 0)
                ShowNoContent();
        }

        public void AddChoice(Choice newChoice)
        {
            if (newChoice == null) return;
            // Drops entries with a null or whitespace key, so every stored key can match in
            // SelectKey. Duplicate keys are kept.
            if (string.IsNullOrWhiteSpace(newChoice.Key)) return;

            _choices.Add(newChoice);
        }

        private void EnsureHooks()
        {
            if (_hooksInstalled) return;
            _hooksInstalled = true;

            if (_leftButton != null)
                _leftButton.onClick.AddListener(PreviousChoice);

            if (_rightButton != null)
                _rightButton.onClick.AddListener(NextChoice);

            // This is a static event, so OnDestroy must remove the handler.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void ClearAllChoicesInternal()
        {
            // Unsubscribe from current label updates first so we don't get stale UI updates.
            UnsubscribeCurrentLabel();
            UnsubscribeNoContent();

            _choices.Clear();
            _currentChoice = null;
            _currentIndex = -1;
        }

        private void NextChoice()
        {
            if (_choices.Count <= 0) return;

            // Wraps forward. With 3 choices at index 2, (2+1)%3 = 0. From -1, when nothing is
            // selected, it lands on 0.
            int nextIndex = (_currentIndex + 1) % _choices.Count;
            SelectIndex(nextIndex, notify: true);
        }

        private void PreviousChoice()
        {
            if (_choices.Count <= 0) return;

            int prevIndex = _currentIndex - 1;
            // Wraps backward, so index 0 goes to Count-1. From -1 it also lands on the last entry.
            if (prevIndex < 0) prevIndex = _choices.Count - 1;

            SelectIndex(prevIndex, notify: true);
        }

        private void SelectIndex(int index, bool notify)
        {
            // Out-of-range indices are ignored, leaving the selection and subscriptions unchanged.
            if (index < 0 || index >= _choices.Count) return;

            // Must run before _currentChoice changes, because the unsubscribe methods find the
            // label through the current choice.
            UnsubscribeCurrentLabel();
            UnsubscribeNoContent();

            _currentIndex = index;
            _currentChoice = _choices[index];

            // Subscribing before the refresh lets the StringChanged raised by RefreshString reach
            // OnCurrentLabelChanged.
            SubscribeCurrentLabel();
            RefreshCurrentLabel();

            if (notify)
                OnChoiceSelected?.Invoke(_currentChoice.Key);
        }

        private void RefreshCurrentLabel()
        {
            if (_contentName == null) return;

            if (_currentChoice == null)
            {
                ShowNoContent();
                return;
            }

            var loc = _currentChoice.Label;
            // A choice with no localized label shows its raw key.
            if (loc == null || loc.IsEmpty)
            {
                _contentName.text = _currentChoice.Key ?? "";
                return;
            }

            // Forces immediate localized string refresh.
            loc.RefreshString();
        }

        private void ShowNoContent()
        {
            if (_contentName == null) return;

            // Ensure we aren't subscribed to a prior choice.
            UnsubscribeCurrentLabel();
            UnsubscribeNoContent();

            // An unset or empty no-content label clears the text.
            if (_noContentLabel == null || _noContentLabel.IsEmpty)
            {
                _contentName.text = "";
                return;
            }

            // Subscribes before refreshing so the refreshed value reaches the label.
            _noContentLabel.StringChanged += OnNoContentStringChanged;
            _noContentLabel.RefreshString();
        }

        private void OnNoContentStringChanged(string value)
        {
            if (_contentName == null) return;
            _contentName.text = value ?? "";
        }

        private void SubscribeCurrentLabel()
        {
            var loc = _currentChoice?.Label;
            // Uses the same IsEmpty test as UnsubscribeCurrentLabel, so both act on the same
            // labels.
            if (loc == null || loc.IsEmpty) return;
            loc.StringChanged += OnCurrentLabelChanged;
        }

        private void UnsubscribeCurrentLabel()
        {
            var loc = _currentChoice?.Label;
            if (loc == null || loc.IsEmpty) return;
            loc.StringChanged -= OnCurrentLabelChanged;
        }

        private void UnsubscribeNoContent()
        {
            if (_noContentLabel == null) return;
            _noContentLabel.StringChanged -= OnNoContentStringChanged;
        }

        private void OnCurrentLabelChanged(string value)
        {
            if (_contentName == null) return;
            _contentName.text = value ?? "";
        }

        private void OnLocaleChanged(Locale _)
        {
            // If we have something selected, re-render its label.
            if (_choices.Count == 0)
            {
                ShowNoContent();
                return;
            }

            // If choices exist but none is selected, this ends in ShowNoContent.
            RefreshCurrentLabel();
        }

        private void OnDestroy()
        {
            if (_leftButton != null)
                _leftButton.onClick.RemoveListener(PreviousChoice);

            if (_rightButton != null)
                _rightButton.onClick.RemoveListener(NextChoice);

            UnsubscribeCurrentLabel();
            UnsubscribeNoContent();

            // Without this, the static locale event would keep calling this destroyed component.
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }
        
        [Serializable]
        public class Choice
        {
            /// <summary>
            /// Key is the identifier matched by SelectKey and passed to OnChoiceSelected. Label may
            /// be left empty.
            /// </summary>
            public string Key;
            public LocalizedString Label;
        }
    }
}
