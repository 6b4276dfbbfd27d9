using System;

namespace PelreVik
{
    /// <summary>
    /// Contract for a control that exposes one selected choice, identified by a string key.
    /// </summary>
    public interface IChoicePicker
    {

        /// <summary>
        /// Called when a choice is selected by the user.
        /// </summary>
        event Action<string> OnChoiceSelected;
        
        /// <summary>
        /// Initialize the picker, optionally selecting a default key.
        /// </summary>
        void Init(string defaultKey = null);

        /// <summary>
        /// Force current choice by key.
        /// </summary>
        /// <returns>true if found</returns>
        bool SelectKey(string key);
        /// <summary>
        /// When notify is false, the key is selected without raising OnChoiceSelected.
        /// </summary>
        bool SelectKey(string key, bool notify);

        /// <summary>
        /// Selects a choice by key without raising the selection event.
        /// This method exists because unity on value changed method does not notify of whether value was manually or automatically
        /// selected.
        /// </summary>
        /// <param name="key"></param>
        void SetValueWithoutNotify(string key);

        /// <summary>
        /// Current key (or null if none).
        /// </summary>
        string GetCurrentKey();
    }
}
