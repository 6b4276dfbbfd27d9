using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Stores user preferences in PlayerPrefs. Setters save immediately and raise their change event
/// after the write.
/// </summary>
public class UserSettings : IServiceEntry
{
    private const string LangRu = "ru";
    private const string LangEn = "en";
    /// <summary>
    /// MigrateSettingsIfNeeded runs the steps below this number once, then records it.
    /// </summary>
    private const int CurrentSettingsSchemaVersion = 2;

    private string _userName;
    [Header("SaveKeys")]
    public string playerUserNamePPKey = "Player_UserName";
    public string isLeftMousePPKey = "IsLeftClick";
    public string hubThemePPKey = "HubTheme";
    public string languagePPKey = "Language";
    public string qualityPresetPPKey = "QualityPreset";
    public string firstLaunchPP = "firstLaunch";
    public string sfxVolumePPKey = "AppSFXVolume";
    public string roomVolumePPKey = "GameRoomVolume";
    public string chatVolumePPKey = "ChatVolume";
    public string cameraSensitivityPPKey = "CameraSensitivity";
    public string colorCustomizationPPKey = "CustomizationColor";
    public string colorCustomizationKeyPPKey = "CustomizationColorKey";
    public string settingsSchemaVersionPPKey = "SettingsSchemaVersion";

    public event Action<int> SettingsRotateButtonChanged;
    public event Action<int> SettingsThemeButtonChanged;
    public event Action<string> SettingsLanguageButtonChanged;
    public event Action<string> QualityPresetButtonChanged;
    public event Action<float> SfxVolumeChanged;
    public event Action<float> ChatVolumeChanged;
    public event Action<float> RoomVolumeChanged;
    public event Action<float> CameraSensitivityChanged;
    public event Action<Color> CustomizationColorChanged;
    public event Action<string> CustomizationColorKeyChanged;

    /// <summary>
    /// Holds the newest requested locale, so when several requests arrive before localization
    /// finishes initializing, only the last one is applied.
    /// </summary>
    private string _pendingLocaleKey = LangRu;
    /// <summary>
    /// Empty means nothing has been applied yet, so the first ApplyQualitySafely call always
    /// proceeds.
    /// </summary>
    private string _lastAppliedQualityKey = "";
    private QualitySettings _qualitySettings;
    private bool _localeInitHooked;
    private System.Threading.CancellationTokenSource _qualityApplyCts;
    // Разрешение окна: доступность зашита в SupportsResolutionSetting,
    // так что в будущем достаточно изменить условие без правки остального кода.
    public string screenResolutionPPKey = "ScreenResolution";        // PlayerPrefs: сохранённое разрешение "WxH" в логических пикселях Unity.
    /// <summary>Ширины-уровни при 16:9 и уже. Высота = round(ширина / родное_соотношение).</summary>
    private static readonly int[] ResolutionTierWidths = { 1280, 1920, 2560, 3840 };
    /// <summary>Высоты-уровни при ультраширокой ориентации. Ширина = round(высота × родное_соотношение).</summary>
    private static readonly int[] ResolutionTierHeights = { 720, 1080, 1440, 2160 };
    /// <summary>Порог "широкого" монитора: при width/height >= порога уровни берутся по высоте, иначе по ширине.
    /// 21:9 (~2.33) и 21:10 (~2.1) выше, 16:10 (1.6) и 4:3 (1.33) ниже.</summary>
    private const float UltrawideAspect = 1.9f;
    /// <summary>Уровень считается "нативным", если его ширина и высота отличаются от натива не более чем на это число пикселей.
    /// Такие уровни схлопываются в одну строку, выбирается только сам натив.</summary>
    private const int NativeMatchTolerance = 8;

    public static bool SupportsResolutionSetting => true;

    public event Action<string> ScreenResolutionChanged;
    public const float MinCameraSensitivity = 0f;
    public const float MaxCameraSensitivity = 7.5f;
    public const float DefaultCameraSensitivity = 3.75f;
    /// <summary>
    /// A raw value equal to this gives a camera scale of exactly 1.
    /// </summary>
    public const float CameraSensitivityBaseline = 1.5f;

    private void MigrateSettingsIfNeeded()
    {
        // A missing key reads as 0, so a fresh install also passes through, but only an existing
        // stored value is rescaled.
        int schemaVersion = PlayerPrefs.GetInt(settingsSchemaVersionPPKey, 0);
        if (schemaVersion >= CurrentSettingsSchemaVersion) return;

        // 1) версия 2: новая формула sensitivity = value / 1.5
        if (schemaVersion < 2 && PlayerPrefs.HasKey(cameraSensitivityPPKey))
        {
            float legacy = PlayerPrefs.GetFloat(cameraSensitivityPPKey, 0f);
            if (legacy > 0f)
            {
                // For example, legacy 1.0 becomes 2.5, which CameraSensitivityToScale turns into
                // about 1.67. Any legacy value of 3.0 or more clamps to 7.5.
                PlayerPrefs.SetFloat(cameraSensitivityPPKey, Mathf.Clamp(legacy * 2.5f, 0.01f, MaxCameraSensitivity));
            }
        }

        // The version is written even when nothing was rescaled, so the multiplication never runs
        // twice on one value.
        PlayerPrefs.SetInt(settingsSchemaVersionPPKey, CurrentSettingsSchemaVersion);
        PlayerPrefs.Save();
    }

    public void Init()
    {
        // QualitySettings may not be registered yet. A null here is retried in
        // RequestApplyQualityOnStartup.
        ServiceLocator.TryResolve<QualitySettings>(out _qualitySettings);
        // Migration has to come before anything reads the sensitivity value.
        MigrateSettingsIfNeeded();
        ApplySavedLanguageOnStartup();

        // The first-launch preset is written before the startup apply below, so that apply reads
        // it.
        if (PlayerPrefs.GetInt(firstLaunchPP, 0) == 0)
        {
            PlayerPrefs.SetInt(firstLaunchPP, 1);
            PlayerPrefs.Save();

            string preset = NormalizeQualityKey(DetectPlatformPreset());
            PlayerPrefs.SetString(qualityPresetPPKey, preset);
            PlayerPrefs.Save();
        }

        // Применение графики: DI-конфиг готов, тяжелый QualityPresetApplier — debounce/yield.
        RequestApplyQualityOnStartup().Forget();

        // Разрешение экрана: только сохранённый выбор игрока.
        // Ждём большее число кадров, чтобы Screen.safeArea / mainWindowDisplayInfo
        // успели стабилизироваться на конкретной ОС.
        ApplySavedResolutionOnStartup().Forget();
    }

    private string DetectPlatformPreset()
    {
        return "High";
    }

    // ----------------------------------- LANGUAGE

    public void SetLanguageChoice(string key)
    {
        key = NormalizeLanguageKey(key);
        PlayerPrefs.SetString(languagePPKey, key);
        PlayerPrefs.Save();
        // The language event fires only once the locale is actually selected, which can be a later
        // frame.
        ApplyLocaleDeferred(key, true);
    }

    public string GetLanguageKey()
    {
        string raw = PlayerPrefs.GetString(languagePPKey, LangRu);
        string normalized = NormalizeLanguageKey(raw);
        // Rewrites stored display names such as "English" to the short code, so later reads need
        // no conversion.
        if (!string.Equals(raw, normalized, StringComparison.Ordinal))
        {
            PlayerPrefs.SetString(languagePPKey, normalized);
            PlayerPrefs.Save();
        }
        return normalized;
    }

    public bool IsEnglish()
    {
        // The stored key is consulted only while no locale is selected.
        Locale selected = LocalizationSettings.SelectedLocale;
        if (selected == null)
            return GetLanguageKey() == LangEn;

        return string.Equals(selected.Identifier.Code, LangEn, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Maps display names and doubled codes to "ru" or "en", and blank input to "ru". Any other
    /// text comes back trimmed and is left to the locale lookup.
    /// </summary>
    private string NormalizeLanguageKey(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return LangRu;

        key = key.Trim();
        if (string.Equals(key, "English", StringComparison.OrdinalIgnoreCase)) return LangEn;
        if (string.Equals(key, "Русский", StringComparison.OrdinalIgnoreCase)) return LangRu;
        if (string.Equals(key, "Russian", StringComparison.OrdinalIgnoreCase)) return LangRu;
        if (string.Equals(key, LangEn, StringComparison.OrdinalIgnoreCase)) return LangEn;
        if (string.Equals(key, LangRu, StringComparison.OrdinalIgnoreCase)) return LangRu;
        if (string.Equals(key, "ru ru", StringComparison.OrdinalIgnoreCase)) return LangRu;
        if (string.Equals(key, "en en", StringComparison.OrdinalIgnoreCase)) return LangEn;
        return key;
    }

    private void ApplySavedLanguageOnStartup()
    {
        // Синхронно не ждём — основной startup не блокируем (IDontDestroyOnLoad → ProjectInit до MenuProcessor).
        // Инициализация локали и загрузка таблиц выполняется асинхронно.
        string key = GetLanguageKey();
        ApplyLocaleDeferred(key, invokeEventRaiseAfterApply: false);
    }

    private void ApplyLocaleDeferred(string key, bool invokeEventRaiseAfterApply)
    {
        _pendingLocaleKey = key;

        var initOp = LocalizationSettings.InitializationOperation;
        if (initOp.IsDone)
        {
            ApplyLocaleNow(key, invokeEventRaiseAfterApply);
            return;
        }

        // Only one Completed handler is attached. Later calls just replace _pendingLocaleKey,
        // which the handler reads when it runs.
        if (_localeInitHooked)
            return;

        _localeInitHooked = true;
        initOp.Completed += _ =>
        {
            _localeInitHooked = false;
            ApplyLocaleNow(_pendingLocaleKey, invokeEventRaiseAfterApply);
        };
    }

    private void ApplyLocaleNow(string key, bool invokeEventRaiseAfterApply)
    {
        var available = LocalizationSettings.AvailableLocales;
        var list = available == null ? null : available.Locales;
        // With no locales, the selection stays as it is and no event is raised.
        if (list == null || list.Count == 0)
            return;

        // Code match ignores case. An unknown key falls back to the first available locale.
        Locale targetLocale = list.Find(t => string.Equals(t.Identifier.Code, key, StringComparison.OrdinalIgnoreCase));
        if (targetLocale == null)
            targetLocale = list[0];

        LocalizationSettings.SelectedLocale = targetLocale;

        if (invokeEventRaiseAfterApply)
            SettingsLanguageButtonChanged?.Invoke(key);
    }

    // ----------------------------------- QUALITY

    public void SetPresetChoice(string key)
    {
        key = NormalizeQualityKey(key);
        PlayerPrefs.SetString(qualityPresetPPKey, key);
        PlayerPrefs.Save();
        // The event fires with the normalized key before the preset is applied, which happens at
        // the end of the frame.
        QualityPresetButtonChanged?.Invoke(key);
        RequestApplyQualityDebounced(key);
    }

    public string GetQualityPresetKey()
    {
        string raw = PlayerPrefs.GetString(qualityPresetPPKey, "High");
        string normalized = NormalizeQualityKey(raw);
        if (!string.Equals(raw, normalized, StringComparison.Ordinal))
        {
            PlayerPrefs.SetString(qualityPresetPPKey, normalized);
            PlayerPrefs.Save();
        }
        return normalized;
    }

    /// <summary>
    /// Any unrecognized key becomes "High", so the result is always "High", "Normal" or "Low".
    /// </summary>
    private string NormalizeQualityKey(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return "High";

        key = key.Trim();
        if (string.Equals(key, "Высокое", StringComparison.OrdinalIgnoreCase)) return "High";
        if (string.Equals(key, "Среднее", StringComparison.OrdinalIgnoreCase)) return "Normal";
        if (string.Equals(key, "Низкое", StringComparison.OrdinalIgnoreCase)) return "Low";
        if (string.Equals(key, "High", StringComparison.OrdinalIgnoreCase)) return "High";
        if (string.Equals(key, "Normal", StringComparison.OrdinalIgnoreCase)) return "Normal";
        if (string.Equals(key, "Low", StringComparison.OrdinalIgnoreCase)) return "Low";
        return "High";
    }

    private async UniTaskVoid RequestApplyQualityOnStartup()
    {
        // Waits until the end of the frame so preset application does not hold up startup.
        await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

        if (_qualitySettings == null)
        {
            float start = Time.realtimeSinceStartup;
            // Polls every 100 ms for up to 2 s. If the service is still missing,
            // ApplyQualitySafely only records the key.
            while (_qualitySettings == null && (Time.realtimeSinceStartup - start) < 2f)
            {
                ServiceLocator.TryResolve<QualitySettings>(out _qualitySettings);
                if (_qualitySettings != null) break;
                await UniTask.Delay(100, cancellationToken: default);
            }
        }

        string key = GetQualityPresetKey();
        ApplyQualitySafely(key);
    }

    private void RequestApplyQualityDebounced(string key)
    {
        // Cancelling the previous token means only the last choice made within one frame is
        // applied.
        _qualityApplyCts?.Cancel();
        _qualityApplyCts?.Dispose();
        _qualityApplyCts = new System.Threading.CancellationTokenSource();
        ApplyQualityDebouncedAsync(key, _qualityApplyCts.Token).Forget();
    }

    private async UniTaskVoid ApplyQualityDebouncedAsync(string key, System.Threading.CancellationToken token)
    {
        try
        {
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, token);
            if (token.IsCancellationRequested) return;

            if (_qualitySettings == null)
                ServiceLocator.TryResolve<QualitySettings>(out _qualitySettings);

            ApplyQualitySafely(key);
        }
        catch (OperationCanceledException) { }
    }

    private void ApplyQualitySafely(string key)
    {
        key = NormalizeQualityKey(key);
        // Re-selecting the last applied key is a no-op and does not re-run the preset switch.
        if (string.Equals(_lastAppliedQualityKey, key, StringComparison.OrdinalIgnoreCase))
            return;

        // The key is recorded even without a QualitySettings instance, so a later call with the
        // same key is skipped.
        if (_qualitySettings == null)
        {
            _lastAppliedQualityKey = key;
            return;
        }

        var selectedPreset = KeyToPresetEnum(key);
        bool applied = _qualitySettings.TrySetPresetActive(selectedPreset, true);
        if (applied)
        {
            _lastAppliedQualityKey = key;
            return;
        }

        // Если выбранный пресет локально нестабилен, делаем безопасный fallback
        // на High, чтобы вернуть предыдущее стабильное поведение и не ронять SRP import.
        if (!string.Equals(key, "High", StringComparison.OrdinalIgnoreCase))
        {
            // A failed preset reverts the stored choice and the UI to "High". If "High" itself
            // fails, nothing is recorded, and the next call tries again.
            PlayerPrefs.SetString(qualityPresetPPKey, "High");
            PlayerPrefs.Save();
            QualityPresetButtonChanged?.Invoke("High");
            _qualitySettings.TrySetPresetActive(QualityPresetEnum.high, false);
            _lastAppliedQualityKey = "High";
        }
    }

    private QualityPresetEnum KeyToPresetEnum(string key)
    {
        string normalized = NormalizeQualityKey(key);
        switch (normalized)
        {
            case "Low":
                return QualityPresetEnum.low;
            case "Normal":
                return QualityPresetEnum.normal;
            default:
                return QualityPresetEnum.high;
        }
    }

    // ----------------------------------- RESOLUTION

    /// <summary>Строка в PlayerPrefs, вроде "1920x1080". Сравнение только по этому формату.</summary>
    public static string ResolutionToKey(Vector2Int size) => $"{size.x}x{size.y}";

    /// <summary>Разбор формата "WxH". Возвращает false, если строка не похожа на разрешение.</summary>
    public static bool TryParseResolutionKey(string key, out Vector2Int size)
    {
        size = default;
        if (string.IsNullOrWhiteSpace(key)) return false;
        // Accepts "1920X1080" and padded input. Rejects "1920x" and "1920x1080x1".
        var parts = key.Trim().ToLowerInvariant().Split('x');
        if (parts.Length != 2) return false;
        if (!int.TryParse(parts[0], out int w) || !int.TryParse(parts[1], out int h)) return false;
        // Anything below 320x200 is treated as invalid.
        if (w < 320 || h < 200) return false; // защита от мусора в prefs
        size = new Vector2Int(w, h);
        return true;
    }

    /// <summary>
    /// Натив монитора в логических пикселях. Приоритет — mainWindowDisplayInfo
    /// (не зависит от фокуса игры), фоллбэк на currentResolution.
    /// </summary>
    private static Vector2Int GetNativeResolution()
    {
        var info = Screen.mainWindowDisplayInfo;
        if (info.width > 0 && info.height > 0)
        {
            return new Vector2Int(info.width, info.height);
        }

        var fallback = Screen.currentResolution;
        return new Vector2Int(fallback.width, fallback.height);
    }

    /// <summary>
    /// Округление до ближайшего четного (не меньше 2).
    /// </summary>
    private static int EvenRound(float value) => Mathf.Max(2, Mathf.RoundToInt(value / 2f) * 2);

    /// <summary>
    /// Список уровней разрешения не выше натива монитора, под его ориентацию; натив — последним.
    /// Соотношение сторон определяется по нативу монитора (см. GetNativeResolution).
    /// </summary>
    public List<Vector2Int> GetResolutionOptions()
    {
        var options = new List<Vector2Int>();
        if (!SupportsResolutionSetting) return options;

        Vector2Int native = GetNativeResolution();
        if (native.x <= 0 || native.y <= 0) return options;

        // Example: native 2560x1080 gives aspect 2.37, which is wide. Height 720 gives 1706x720,
        // 1080 matches native and is skipped, and 1440 and 2160 exceed native. For native
        // 1920x1200, the options are 1280x800 and 1920x1200.
        float aspect = (float)native.x / native.y;
        bool wide = aspect >= UltrawideAspect;

        for (int i = 0; i < ResolutionTierWidths.Length; i++)
        {
            int w; int h;
            if (wide)
            {
                h = ResolutionTierHeights[i];
                w = EvenRound(h * aspect);
            }
            else
            {
                w = ResolutionTierWidths[i];
                h = EvenRound(w / aspect);
            }

            if (w > native.x || h > native.y) continue; // чёткость не выше натива

            bool isNative = Mathf.Abs(w - native.x) <= NativeMatchTolerance
                         && Mathf.Abs(h - native.y) <= NativeMatchTolerance;
            if (isNative) continue; // натив уже в списке в конце
            options.Add(new Vector2Int(w, h));
        }

        // Native is always appended, so the list is never empty once the native size is known.
        options.Add(native);
        return options;
    }

    /// <summary>
    /// Ключ текущего сохранённого разрешения для dropdown.
    /// Если в PlayerPrefs нет ключа или ключ не совпадает ни с одним тиром — возвращаем
    /// ближайший тир к текущему Screen.width/Screen.height.
    /// Первый запуск ничего не меняет: игра уже в каком-то разрешении при старте –
    /// показываем его, если оно легитимно.
    /// </summary>
    public string GetResolutionKey()
    {
        List<Vector2Int> options = GetResolutionOptions();
        // Null is returned only when the native size is unknown.
        if (options.Count == 0) return null;

        // A saved value counts only if it exactly equals a current option. A value saved on
        // another monitor falls through to the nearest-area match.
        if (PlayerPrefs.HasKey(screenResolutionPPKey)
            && TryParseResolutionKey(PlayerPrefs.GetString(screenResolutionPPKey), out Vector2Int saved)
            && options.Contains(saved))
        {
            return ResolutionToKey(saved);
        }

        // Фоллбэк: ближайший по площади тир к Screen.width/Screen.height.
        Vector2Int current = options[options.Count - 1];
        long bestDiff = long.MaxValue;
        // Areas are compared as long. On equal distance the earlier option wins, because the
        // comparison is strict. Nothing is saved here, so startup keeps the current size.
        long currentArea = (long)Screen.width * Screen.height;
        for (int i = 0; i < options.Count; i++)
        {
            long diff = Math.Abs((long)options[i].x * options[i].y - currentArea);
            if (diff < bestDiff) { bestDiff = diff; current = options[i]; }
        }
        return ResolutionToKey(current);
    }

    /// <summary>
    /// Сохранить и применить выбор разрешения. Ключ должен быть "WxH" и из списка GetResolutionOptions.
    /// Полноэкранный режим берётся из Screen.fullScreenMode — окно сохраняет текущий тип экрана.
    /// </summary>
    public void SetResolutionChoice(string key)
    {
        if (!SupportsResolutionSetting) return;
        if (!TryParseResolutionKey(key, out Vector2Int size)) return;
        var choices = GetResolutionOptions();
        // Only sizes from the current option list ever reach Screen.SetResolution.
        if (!choices.Contains(size)) return;

        PlayerPrefs.SetString(screenResolutionPPKey, ResolutionToKey(size));
        PlayerPrefs.Save();
        ApplyResolution(size);
        // The event receives the re-formatted key, not the caller's string.
        ScreenResolutionChanged?.Invoke(ResolutionToKey(size));
    }

    private async UniTaskVoid ApplySavedResolutionOnStartup()
    {
        if (!SupportsResolutionSetting) return;
        // Without a saved choice, startup never changes the resolution.
        if (!PlayerPrefs.HasKey(screenResolutionPPKey)) return; // первый запуск — ничего не трогаем

        // Ждём несколько кадров после старта, чтобы mainWindowDisplayInfo и safeArea
        // были уже инициализированы на конкретной ОС.
        await UniTask.DelayFrame(3, cancellationToken: default);

        // The saved key is parsed only after the delay, against the option list built at that
        // moment.
        if (!TryParseResolutionKey(PlayerPrefs.GetString(screenResolutionPPKey), out Vector2Int size)) return;
        // Не применяем, если сохранённое разрешение не из текущего ассортимента
        // (изменился натив — старые тиры больше не актуальны).
        if (!GetResolutionOptions().Contains(size)) return;

        ApplyResolution(size);
    }

    private static void ApplyResolution(Vector2Int size)
    {
        // Если разрешение уже такое же — ничего не делаем.
        if (Screen.width == size.x && Screen.height == size.y) return;
        // Keeps the current full-screen mode and changes only the size.
        Screen.SetResolution(size.x, size.y, Screen.fullScreenMode);
    }
    // ----------------------------------- MOUSEROTATEBUTTON

    public void SetRotationButton(string key)
    {
        // Only the exact, case-sensitive "Left" selects the left button.
        SetRotationButton(key == "Left");
    }

    public int GetRotationButton()
    {
        // 1 means left. The default of 0 means not left.
        return PlayerPrefs.GetInt(isLeftMousePPKey, 0);
    }

    private void SetRotationButton(bool isLeft)
    {
        PlayerPrefs.SetInt(isLeftMousePPKey, isLeft ? 1 : 0);
        PlayerPrefs.Save();
        SettingsRotateButtonChanged?.Invoke(isLeft ? 1 : 0);
    }
    //---------------- COLOR CUSTOMIZATION
    public void SetCustomizationColor(Color customColor)
    {
        // Only RGB is stored, so a value read back always has alpha 1.
        string htmlColor = "#" + ColorUtility.ToHtmlStringRGB(customColor);
        PlayerPrefs.SetString(colorCustomizationPPKey, htmlColor);
        PlayerPrefs.Save();
        CustomizationColorChanged?.Invoke(customColor);
    }

    public Color GetCustomizationColor()
    {
        string htmlColor = PlayerPrefs.GetString(colorCustomizationPPKey, "#FFFFFF");

        // Also accepts values stored without '#'.
        if (!htmlColor.StartsWith("#"))
        {
            htmlColor = "#" + htmlColor;
        }

        if (ColorUtility.TryParseHtmlString(htmlColor, out Color color))
        {
            return color;
        }

        // An unparsable stored value falls back to white.
        return Color.white;
    }

    //---------------- COLOR CUSTOMIZATION KEY (выбор из пула)
    /// <summary>
    /// Сохраняет выбранный индивидуальный цвет по идентификатору пула (GlobalItemId как строка).
    /// </summary>
    public void SetCustomizationColorKey(string key)
    {
        // Null is stored as empty, which GetCustomizationColorKey reports as no selection.
        key = key ?? "";
        PlayerPrefs.SetString(colorCustomizationKeyPPKey, key);
        PlayerPrefs.Save();
        CustomizationColorKeyChanged?.Invoke(key);
    }

    /// <summary>
    /// Текущий выбранный ключ цвета (строка GlobalItemId). Пустая строка — не выбран.
    /// </summary>
    public string GetCustomizationColorKey()
    {
        return PlayerPrefs.GetString(colorCustomizationKeyPPKey, "");
    }

    //---------------- CHAT VOLUME

    public void SetChatVolume(float volume)
    {
        PlayerPrefs.SetFloat(chatVolumePPKey, volume);
        PlayerPrefs.Save();

        ChatVolumeChanged?.Invoke(volume);
    }

    public float GetChatVolume()
    {
        return PlayerPrefs.GetFloat(chatVolumePPKey, 1f);
    }
    // ---------------- CAMERA SENSITIVITY

    /// <summary>
    /// Преобразует "сырую" чувствительность из настроек (значения, хранимые в PlayerPrefs)
    /// в множитель, который применяется к углу камеры
    /// (`ThirdPersonCameraSystem`): значение делится на <see cref="CameraSensitivityBaseline"/>.
    /// </summary>
    public static float CameraSensitivityToScale(float rawSensitivity) =>
        rawSensitivity / CameraSensitivityBaseline;

    /// <summary>
    /// Сохраняет чувствительность камеры из слайдера в Canvas_Menu_Settings.
    /// Значение ограничивается диапазоном (0.01 … <see cref="MaxCameraSensitivity"/>) перед записью
    /// в PlayerPrefs (см. <see cref="CameraSensitivityToScale"/> для
    /// применения).
    /// </summary>
    public void SetCameraSensitivity(float sensitivity)
    {
        // The 0.01 floor keeps stored values above 0, which GetCameraSensitivity would otherwise
        // replace with the default.
        sensitivity = Mathf.Clamp(sensitivity, 0.01f, MaxCameraSensitivity);
        PlayerPrefs.SetFloat(cameraSensitivityPPKey, sensitivity);
        PlayerPrefs.Save();

        CameraSensitivityChanged?.Invoke(sensitivity);
    }

    public float GetCameraSensitivity()
    {
        float value = PlayerPrefs.GetFloat(cameraSensitivityPPKey, DefaultCameraSensitivity);
        // Zero or a negative value is replaced with 3.75 and written back.
        if (value <= 0f)
        {
            value = DefaultCameraSensitivity;
            PlayerPrefs.SetFloat(cameraSensitivityPPKey, value);
            PlayerPrefs.Save();
        }

        return value;
    }
    //---------------- SFX VOLUME
    public void SetAppSFXVolume(float volume)
    {
        PlayerPrefs.SetFloat(sfxVolumePPKey, volume);
        PlayerPrefs.Save();

        SfxVolumeChanged?.Invoke(volume);
    }

    public float GetAppSFXVolume()
    {
        return PlayerPrefs.GetFloat(sfxVolumePPKey, 1f);
    }

    //---------------- ROOM VOLUME

    public void SetRoomVolume(float volume)
    {
        PlayerPrefs.SetFloat(roomVolumePPKey, volume);
        PlayerPrefs.Save();
        RoomVolumeChanged?.Invoke(volume);
    }

    public float GetRoomVolume()
    {
        return PlayerPrefs.GetFloat(roomVolumePPKey, 1f);
    }
    // ---------------- NICKNAME
    public void SetNicknamePrefs(string userName)
    {
        _userName = userName ?? "";
        PlayerPrefs.SetString(playerUserNamePPKey, _userName);
        PlayerPrefs.Save();
    }

    public string GetNicknamePrefs()
    {
        _userName = PlayerPrefs.GetString(playerUserNamePPKey, "");
        //Есть шанс, что другим игрокам вы будете видны как "Player_рандомные циферки"
        if (string.IsNullOrEmpty(_userName))
        {
            // The range gives 1 to 9999. The name is saved so it stays the same across sessions.
            _userName = "Player_" + UnityEngine.Random.Range(1, 10000).ToString();
            PlayerPrefs.SetString(playerUserNamePPKey, _userName);
            PlayerPrefs.Save();
        }

        return _userName;
    }
}
