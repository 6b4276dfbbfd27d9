/*
 * Runs the settings screen. Sliders and pickers write straight into UserSettings, and UserSettings
 * change events write back into the pickers without notifying, so the two sides stay in step
 * without feedback loops. Init resolves services and attaches all listeners once; OpenSettings
 * reloads the stored values on every open and enables the test-room button only when opened from
 * the hub. Escape closes the screen unless the panel service is busy or the shared escape guard
 * refuses. Two toggles switch between the main and microphone sub-panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using DORVILIN.Relay.Bootstrap;
using Draviro;
using TriLibCore.SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Slider = UnityEngine.UI.Slider;
using Object = UnityEngine.Object;

public class SettingsCanvas : MonoBehaviour, IServiceEntry
{
    [SerializeField] private GameObject _settingsParentObject;
    [SerializeField] private CanvasGroup _canvasGroup;
    
    [SerializeField] private Button _testRoomButton;
    [SerializeField] private Button _returnButton;

    [SerializeField] private PelreVik.LocalizedStringButtonedChoicePicker _languagePicker;
    [SerializeField] private PelreVik.LocalizedStringButtonedChoicePicker _micVidDefaultPicker;
    [SerializeField] private PelreVik.LocalizedStringButtonedChoicePicker _leftRightRotationPicker;
    [SerializeField] private PelreVik.LocalizedRowButtonsChoicePicker _qualityPresetPicker;
    [SerializeField] private PelreVik.LocalizedRowButtonsChoicePicker _resolutionPicker;
    [SerializeField] private GameObject _resolutionLine;

    [SerializeField] private Slider _roomVolume;
    [SerializeField] private Slider _chatVolume;
    [SerializeField] private Slider _sfxVolume;
    [SerializeField] private Slider _cameraSensitivity;
    [SerializeField] private GameObject _mainSettings;
    [SerializeField] private GameObject _micSettings;
    [SerializeField] private Toggle _mainSettingsToggle;
    [SerializeField] private Toggle _micSettingsToggle;
    
    private UserSettings _userSettings;
    private PanelService _panelService;
    private bool _isOpened;
    private string _resolutionChoicesSignature;

    /// <summary>
    /// The screen counts as open only while the flag is set and the parent is active, so a parent
    /// disabled elsewhere also reads as closed.
    /// </summary>
    public bool IsOpen => _isOpened && _settingsParentObject != null && _settingsParentObject.activeSelf;

    public void Init()
    {
        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _panelService = ServiceLocator.Resolve<PanelService>();
        _isOpened = false;
        
        if (_languagePicker != null)
        {
            // Three pickers start on their stored key. The mic/video and resolution pickers start
            // with no selection; resolution choices are filled later by RefreshResolutionChoices.
            _languagePicker.Init(_userSettings.GetLanguageKey());
        }
        if (_qualityPresetPicker != null)
        {
            _qualityPresetPicker.Init(_userSettings.GetQualityPresetKey());
        }
        if (_micVidDefaultPicker != null)
        {
            _micVidDefaultPicker.Init(null);
        }
        if (_resolutionPicker != null)
        {
            _resolutionPicker.Init(null);
        }
        if (_resolutionLine != null)
        {
            // The resolution row is hidden where UserSettings reports no resolution support.
            // RefreshResolutionChoices also hides it when the option list is empty.
            _resolutionLine.SetActive(UserSettings.SupportsResolutionSetting);
        }
        if (_leftRightRotationPicker != null)
        {
            // A stored rotation value of 1 maps to "Left", and any other value maps to "Right".
            _leftRightRotationPicker.Init(_userSettings.GetRotationButton() == 1 ? "Left" : "Right");
        }

        // onValueChanged fires on every change, so each value reached while dragging is saved, not
        // only the final one.
        if (_roomVolume != null)
            _roomVolume.onValueChanged.AddListener((t) => { _userSettings.SetRoomVolume(t);});
        
        if (_chatVolume != null)
            _chatVolume.onValueChanged.AddListener((t) => { _userSettings.SetChatVolume(t);});
        
        if (_sfxVolume != null)
            _sfxVolume.onValueChanged.AddListener((t) => { _userSettings.SetAppSFXVolume(t);});
        
        if (_cameraSensitivity != null)
            _cameraSensitivity.onValueChanged.AddListener((t) => { _userSettings.SetCameraSensitivity(t);});
        
        if (_leftRightRotationPicker != null)
        {
            // Picker selections go directly to UserSettings methods. The reverse path is the four
            // change events subscribed below.
            _leftRightRotationPicker.OnChoiceSelected += _userSettings.SetRotationButton;
        }
        if (_languagePicker != null)
        {
            _languagePicker.OnChoiceSelected += _userSettings.SetLanguageChoice;
        }
        if (_qualityPresetPicker != null)
        {
            _qualityPresetPicker.OnChoiceSelected += _userSettings.SetPresetChoice;
        }
        if (_resolutionPicker != null)
        {
            _resolutionPicker.OnChoiceSelected += _userSettings.SetResolutionChoice;
        }

        // These handlers use SetValueWithoutNotify, so a change made elsewhere updates the picker
        // without raising OnChoiceSelected back into UserSettings.
        _userSettings.ScreenResolutionChanged += OnResolutionSettingChanged;
        _userSettings.SettingsLanguageButtonChanged += OnLanguageSettingChanged;
        _userSettings.QualityPresetButtonChanged += OnQualitySettingChanged;
        _userSettings.SettingsRotateButtonChanged += OnRotateSettingChanged;

        if (_cameraSensitivity != null)
        {
            // The range is set before LoadSettings. Otherwise the default 0..1 slider range would
            // clamp a stored value such as 5 down to 1 on assignment.
            _cameraSensitivity.minValue = 0f;
            _cameraSensitivity.maxValue = 7.5f;
        }
        
        // LoadSettings runs after the slider listeners exist. Assigning a slider value there that
        // differs from the current one raises onValueChanged and writes the same value back into
        // UserSettings.
        LoadSettings();
        
        if (_returnButton != null)
        {
            _returnButton.onClick.AddListener(() => { CloseSettings(); });
        }
            
        if (_mainSettingsToggle != null)
        {
            // Only the "on" event switches panels. The handlers ignore "off", so the toggle being
            // turned off cannot undo the panel that was just chosen.
            _mainSettingsToggle.onValueChanged.AddListener(OpenMainSettings);
        }
            
        if (_micSettingsToggle != null)
        {
            _micSettingsToggle.onValueChanged.AddListener(OpenMicSettings);
        }
    }

    private void Update()
    {
        if (!IsOpen)
            return;

        if (!Input.GetKeyDown(KeyCode.Escape))
            return;

        if (_panelService != null && _panelService.IsBusy)
            return;

        // The escape guard is consulted last, only after the screen is open, Escape was pressed
        // this frame, and the panel service is idle.
        if (!EscapeKeyGuard.TryConsume())
            return;

        CloseSettings();
    }

    public void OpenSettings(bool isFromHub)
    {
        // Every open resets to the main sub-panel and reloads stored values, discarding whatever
        // the controls showed before.
        SelectMainSettingsPanel();
        LoadSettings();
        _isOpened = true;
        if (isFromHub)
        {
            // Listeners are replaced on each hub open, so repeated opens do not stack test-room
            // handlers.
            GameEnterController gameEnterController = ServiceLocator.Resolve<GameEnterController>();
            
            if (_testRoomButton != null)
            {
                _testRoomButton.onClick.RemoveAllListeners();
                _testRoomButton.onClick.AddListener(() =>
                {
                    OpenTestRoom(gameEnterController);
                });
            }
        }
        if (_testRoomButton != null)
        {
            // Outside the hub the button is only hidden. Any listener attached by an earlier hub
            // open stays on it.
            _testRoomButton.gameObject.SetActive(isFromHub);
        }

        if (_settingsParentObject != null)
            _settingsParentObject.SetActive(true);
    }

    public void CloseSettings()
    {
        _isOpened = false;
        if(_settingsParentObject != null)
            _settingsParentObject.SetActive(false);
    }
    
    public void OpenTestRoom(GameEnterController gameEnterController)
    {
        string path = null;
        // The cursor is shown for the native folder dialog and hidden again whatever the user
        // chooses.
        Cursor.visible = true;
        path = StandaloneFileBrowser.OpenFolderPanel("Choose Folder", "", false)?.FirstOrDefault()?.Name;
        Cursor.visible = false;
        
        // A cancelled dialog leaves path null, and the settings screen stays open.
        if (path == null)
            return;
        
        // If the chosen path is a file, its parent folder is used instead. A trailing "/" is then
        // appended before StartSolo.
        if (System.IO.File.Exists(path))
        {
            path = System.IO.Path.GetDirectoryName(path);
        }
        
        gameEnterController.StartSolo(path+"/");
        
        CloseSettings();
    }
    
    private void SelectMainSettingsPanel()
    {
        if (_mainSettingsToggle != null)
        {
            _mainSettingsToggle.isOn = true;
        }
    }
    
    private void OpenMainSettings(bool currentSettingsPanel)
    {
        // The handler is called for both states. Acting only when switched on leaves the panels as
        // the newly selected toggle set them.
        if(!currentSettingsPanel)
            return;
        
        if(_mainSettings!=null)
            this._mainSettings.SetActive(true);
        if (_micSettings != null)
            this._micSettings.SetActive(false);
    }
    private void OpenMicSettings(bool currentSettingsPanel)
    {
        if(!currentSettingsPanel)
            return;
        
        if(_mainSettings!=null)
            this._mainSettings.SetActive(false);
        if (_micSettings != null)
            this._micSettings.SetActive(true);
    }
    
    private void OnLanguageSettingChanged(string key)
    {
        if (_languagePicker != null)
        {
            _languagePicker.SetValueWithoutNotify(key);
        }
    }

    private void OnQualitySettingChanged(string key)
    {
        if (_qualityPresetPicker != null)
        {
            _qualityPresetPicker.SetValueWithoutNotify(key);
        }
    }

    private void OnResolutionSettingChanged(string key)
    {
        if (_resolutionPicker != null)
        {
            _resolutionPicker.SetValueWithoutNotify(key);
        }
    }

    private void RefreshResolutionChoices()
    {
        // Nothing is refreshed without a picker or on platforms without a resolution setting.
        if (_resolutionPicker == null || !UserSettings.SupportsResolutionSetting)
        {
            return;
        }

        List<Vector2Int> resolutions = _userSettings.GetResolutionOptions();
        // All option keys are joined with ";", so two options give "key1;key2". Choices are
        // rebuilt only when this signature differs from the last one, so reopening with an
        // unchanged list keeps the existing choice buttons.
        string signature = string.Join(
            ";",
            resolutions.Select(UserSettings.ResolutionToKey));

        if (signature != _resolutionChoicesSignature)
        {
            _resolutionChoicesSignature = signature;
            _resolutionPicker.ClearChoices();
            _resolutionPicker.AddChoices(
                resolutions
                    .Select(o => new PelreVik.LocalizedRowButtonsChoicePicker.Choice
                    {
                        Key = UserSettings.ResolutionToKey(o)
                    })
                    .ToList());
        }

        // A null stored key leaves the picker's current selection untouched.
        string selectedResolution = _userSettings.GetResolutionKey();
        if (selectedResolution != null)
        {
            _resolutionPicker.SetValueWithoutNotify(selectedResolution);
        }
        
        if (_resolutionLine != null)
        {
            // An empty option list hides the row, and any options show it again.
            _resolutionLine.SetActive(resolutions.Count > 0);
        }
    }

    private void OnRotateSettingChanged(int isLeft)
    {
        if (_leftRightRotationPicker != null)
        {
            // This uses the same mapping as Init: 1 is "Left", and every other value is "Right".
            _leftRightRotationPicker.SetValueWithoutNotify(isLeft == 1 ? "Left" : "Right");
        }
    }

    private void OnDestroy()
    {
        if (_testRoomButton != null)
        {
            _testRoomButton.onClick.RemoveAllListeners();
        }

        if (_mainSettingsToggle != null)
        {
            _mainSettingsToggle.onValueChanged.RemoveAllListeners();
        }

        if (_micSettingsToggle != null)
        {
            _micSettingsToggle.onValueChanged.RemoveAllListeners();
        }

        if (_userSettings != null)
        {
            // Removing a method-group delegate works because C# removes a delegate that is equal
            // in both target and method.
            _userSettings.ScreenResolutionChanged -= OnResolutionSettingChanged;
            _userSettings.SettingsLanguageButtonChanged -= OnLanguageSettingChanged;
            _userSettings.QualityPresetButtonChanged -= OnQualitySettingChanged;
            _userSettings.SettingsRotateButtonChanged -= OnRotateSettingChanged;
        }
        
        if (_leftRightRotationPicker != null)
        {
            _leftRightRotationPicker.OnChoiceSelected -= _userSettings.SetRotationButton;
        }
        if (_languagePicker != null)
        {
            _languagePicker.OnChoiceSelected -= _userSettings.SetLanguageChoice;
        }
        if (_qualityPresetPicker != null)
        {
            _qualityPresetPicker.OnChoiceSelected -= _userSettings.SetPresetChoice;
        }
        if (_resolutionPicker != null && _userSettings != null)
        {
            _resolutionPicker.OnChoiceSelected -= _userSettings.SetResolutionChoice;
        }
    }

    public void LoadSettings()
    {
        if (_sfxVolume != null)
            _sfxVolume.value = _userSettings.GetAppSFXVolume();
        if (_chatVolume != null)
            _chatVolume.value = _userSettings.GetChatVolume();
        if (_roomVolume != null)
            _roomVolume.value = _userSettings.GetRoomVolume();
        if (_cameraSensitivity != null)
            _cameraSensitivity.value = _userSettings.GetCameraSensitivity();
        if (_languagePicker != null)
        {
            _languagePicker.SetValueWithoutNotify(_userSettings.GetLanguageKey());
        }
        if (_qualityPresetPicker != null)
        {
            _qualityPresetPicker.SetValueWithoutNotify(_userSettings.GetQualityPresetKey());
        }
        if (_leftRightRotationPicker != null)
        {
            _leftRightRotationPicker.SetValueWithoutNotify(_userSettings.GetRotationButton() == 1 ? "Left" : "Right");
        }
        // Resolution choices are refreshed last, and only rebuilt if the option list's signature
        // changed since the previous open.
        RefreshResolutionChoices();
        
    }
    
    public void SaveSettings()
    {
    }
}
