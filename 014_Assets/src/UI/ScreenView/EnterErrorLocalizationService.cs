/*
 * Maps each EnterErrorType to three localized strings (primary text, secondary text, OK label) set
 * in the inspector list. The list is copied into a dictionary once in Awake, and each getter looks
 * up the type, returning null when nothing is mapped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class EnterErrorLocalizationService : MonoBehaviour, IEnterErrorLocalizationService
{
    [Serializable]
    class ErrorLocalizationEntry
    {
        public DORVILIN.Relay.Bootstrap.EnterErrorType ErrorType;

        public LocalizedString Primary;
        public LocalizedString Secondary;
        public LocalizedString Ok;
    }

    [SerializeField]
    private List<ErrorLocalizationEntry> _entries =
        new List<ErrorLocalizationEntry>();

    /// <summary>
    /// Lookup built from _entries; empty until Awake runs.
    /// </summary>
    private readonly Dictionary<
            DORVILIN.Relay.Bootstrap.EnterErrorType,
            ErrorLocalizationEntry>
        _map =
            new Dictionary<
                DORVILIN.Relay.Bootstrap.EnterErrorType,
                ErrorLocalizationEntry>();

    private bool _initialized;

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Built only once, so later edits to _entries are not seen.
        if (_initialized)
            return;

        _initialized = true;
        _map.Clear();

        foreach (var e in _entries)
        {
            // When several entries share an error type, the first in the list wins and the rest
            // are ignored.
            if (!_map.ContainsKey(e.ErrorType))
                _map.Add(e.ErrorType, e);
        }
    }

    public LocalizedString GetPrimary(
        DORVILIN.Relay.Bootstrap.EnterErrorType type)
    {
        if (_map.TryGetValue(type, out var e))
            return e.Primary;

        // Null for unmapped types, or if called before Awake.
        return null;
    }

    public LocalizedString GetSecondary(
        DORVILIN.Relay.Bootstrap.EnterErrorType type)
    {
        if (_map.TryGetValue(type, out var e))
            return e.Secondary;

        return null;
    }

    public LocalizedString GetOk(
        DORVILIN.Relay.Bootstrap.EnterErrorType type)
    {
        if (_map.TryGetValue(type, out var e))
            return e.Ok;

        return null;
    }
}
