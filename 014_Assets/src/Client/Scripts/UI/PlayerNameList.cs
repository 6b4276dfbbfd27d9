/*
 * Keeps one PlayerNameLine per user name under a parent transform, keyed by name. Start reads
 * conference mode from config and subscribes to the conference app's video, mic, exit and user
 * events, and OnDestroy removes the same handlers. A state event for an unlisted name creates its
 * row first, so updates always have a row to land on. UpdateUserNames syncs the rows to a full
 * list of names.
 */
using System.Linq;
using Byn.Unity.Examples;
using System.Collections.Generic;
using UnityEngine;

public class PlayerNameList : SceneSingleton<PlayerNameList>
{
    public ConferenceApp _conferenceApp;

     private bool _isConferenceModeActive = false;
    
    [SerializeField] private Transform _usernamesParent;
    [SerializeField] private PlayerNameLine _usernameLinePrefab;
    private Dictionary<string, PlayerNameLine> _currentUserNames = new();
    
    void Start()
    {
        // The mode is read once here, and every line created later inherits it.
        _isConferenceModeActive = ServiceLocator.Resolve<GameGeneralConfig>().isConferenceActive;
        _conferenceApp.VideoStateChanged += SetUserCamState;
        _conferenceApp.MicStateChanged += SetUserMicState;
        _conferenceApp.ExitedChat += OnConferenceExit;
        _conferenceApp.UserEntered += OnUserConferenceEnter;
        _conferenceApp.UserExited += OnUserConferenceExit;
    }

    private void OnDestroy()
    {
        _conferenceApp.VideoStateChanged -= SetUserCamState;
        _conferenceApp.MicStateChanged -= SetUserMicState;
        _conferenceApp.ExitedChat -= OnConferenceExit;
        _conferenceApp.UserEntered -= OnUserConferenceEnter;
        _conferenceApp.UserExited -= OnUserConferenceExit;
    }

    public void OnUserConferenceExit(string userName)
    {
        if (!_currentUserNames.ContainsKey(userName))
        {
            // well, this name didn't exist on our list for some reason
            AddUserName(userName);
        }
    }
    
    public void OnUserConferenceEnter(string userName)
    {
        if (!_currentUserNames.ContainsKey(userName))
        {
            // well, this name didn't exist on our list for some reason
            AddUserName(userName);
        }
    }
    
    public void OnConferenceExit()
    {
    }
    
    public void UpdateUserNames(string[] names)
    {
        // Both differences are materialized with ToList before the dictionary changes, because
        // editing it while enumerating Keys would throw. Matching is exact and case-sensitive, and
        // duplicate names collapse to one row. Example: current {A, B} and names [B, C, C] add C
        // and remove A, while B keeps its row and state.
        List<string> toBeDeleted = _currentUserNames.Keys
            .Except(names)
            .ToList();
        
        List<string> toBeAdded = names
            .Except(_currentUserNames.Keys)
            .ToList();

        foreach (var name in toBeAdded)
        {
            AddUserName(name);
        }
        
        foreach (var name in toBeDeleted)
        {
            RemoveUserName(name);
        }
    }
    
    public void SetUserCamState(string name, bool isCamActive)
    {
        if (!_currentUserNames.ContainsKey(name))
        {
            // well, this name didn't exist on our list for some reason
            AddUserName(name);
        }
        
        _currentUserNames[name].SetCamActive(isCamActive);
    }
    
    // muted = 0, speaking = 2
    public void SetUserMicState(string name, int isMutedAndspeaking)
    {
        if (!_currentUserNames.ContainsKey(name))
        {
            // well, this name didn't exist on our list for some reason
            AddUserName(name);
        }
        
        // Any other value, such as 1, counts as neither muted nor active and shows the inactive
        // icon.
        _currentUserNames[name].SetMicMuteAndActive(isMutedAndspeaking == 0, isMutedAndspeaking == 2);
    }
    
    private void RemoveUserName(string name)
    {
        // Called only with keys taken from the dictionary, so the indexer finds the entry. The
        // entry is removed before its object is destroyed.
        var toBeDeleted = _currentUserNames[name].gameObject;
        _currentUserNames.Remove(name);
        Destroy(toBeDeleted);
    }

    private void AddUserName(string name)
    {
        // Passing false keeps the prefab's local layout under the parent instead of its world
        // position. Every caller checks the dictionary first, so no existing line is overwritten.
        PlayerNameLine newNameLine = Instantiate(_usernameLinePrefab,
            _usernamesParent,
            false);
        newNameLine.Init(name, _isConferenceModeActive);
        _currentUserNames[name] = newNameLine;
    }
}
