using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Рантайм-контроллер окружения сцены Model: directional light и skybox.
/// Проецирует параметры из конфига на реальные объекты сцены:
/// интенсивность, цвет и ориентацию направленного света, экспозицию и тинт skybox.
///
/// Материалы skybox клонируются при инициализации — исходные материалы не меняются.
/// Дефолты применяются через <see cref="ApplyDefaults"/>.
/// </summary>
public class ModelEnvironmentController : MonoBehaviour
{
    #region Config

    /// <summary>
    /// Entries line up by index with the runtime clones. An entry with no Material still takes a
    /// slot.
    /// </summary>
    [Serializable]
    public class SkyboxEntry
    {
        public string Name;
        public Material Material;
        public bool AllowTint = true;
    }

    #endregion

    #region References

    /// <summary>
    /// Направленный свет.
    /// Задаётся в инспекторе.
    /// </summary>
    [SerializeField] private Light _directionalLight;

    /// <summary>Общие параметры игры.</summary>
    private GameGeneralConfig _config;

    /// <summary>
    /// Skybox'ы, заданные в инспекторе.
    /// Если список пуст, при инициализации он заполняется из
    /// modelDefaultSkyboxMaterial и modelSkyboxOptions конфига.
    /// </summary>
    [SerializeField] private List<SkyboxEntry> _skyboxes = new List<SkyboxEntry>();

    /// <summary>Клоны skybox материалов, чтобы не трогать asset skybox материалы.</summary>
    private readonly List<Material> _runtimeSkyboxes = new List<Material>();

    /// <summary>Текущий skybox tint.</summary>
    private Color _currentSkyboxTint = Color.white;

    /// <summary>Углы для направления света (yaw и vertical).</summary>
    private float _lightYaw;
    private float _lightVertical;
    private float _currentSkyboxExposure = 1f;
    private int _currentSkyboxIndex;

    #endregion

    #region Props

    /// <summary>
    ///  Текущая skybox.
    /// </summary>
    public int CurrentSkyboxIndex => _currentSkyboxIndex;

    /// <summary>
    /// Текущая экспозиция skybox.
    /// </summary>
    public float CurrentSkyboxExposure => _currentSkyboxExposure;

    /// <summary>
    /// Текущий тинт skybox.
    /// </summary>
    public Color CurrentSkyboxTint => _currentSkyboxTint;

    #endregion

    #region Init

    /// <summary>
    /// Получить конфиг, подготовить skybox'ы и применить дефолты.
    /// </summary>
    public void Init()
    {
        // The config must be resolved first. EnsureSkyboxEntriesFromConfig does nothing while it
        // is null, and the defaults read it without a null check.
        _config = ServiceLocator.Resolve<GameGeneralConfig>();
        BuildRuntimeSkyboxes();
        ApplyDefaults();
    }

    /// <summary>
    /// Применить дефолты освещения и skybox из конфига.
    /// </summary>
    public void ApplyDefaults()
    {
        ApplyLightDefaults();
        ApplySkyboxDefaults();
    }

    /// <summary>Применить дефолты directional light из конфига.</summary>
    public void ApplyLightDefaults()
    {
        SetDirectionalLightIntensity(_config.modelDefaultDirectionalLightIntensity);
        SetDirectionalLightYaw(_config.modelDefaultDirectionalLightYaw);
        SetDirectionalLightVertical(_config.modelDefaultDirectionalLightVertical);
        SetDirectionalLightColor(_config.modelDefaultDirectionalLightColor);
    }

    /// <summary>Применить дефолты skybox из конфига.</summary>
    public void ApplySkyboxDefaults()
    {
        // The index is set first so that the exposure and tint below land on the chosen clone.
        SetSkyboxIndex(_config.modelDefaultSkyboxIndex);
        SetSkyboxExposure(_config.modelDefaultSkyboxExposure);
        SetSkyboxTint(_config.modelDefaultSkyboxTint);
    }

    #endregion

    #region Operations

    /// <summary>Задать интенсивность directional light.</summary>
    public void SetDirectionalLightIntensity(float value)
    {
        // Clamped to [0, 10]. For example, 12 becomes 10 and -1 becomes 0, and the getter returns
        // the clamped value.
        _directionalLight.intensity = Mathf.Clamp(value, 0f, 10f);
    }

    /// <summary>Текущая интенсивность directional light.</summary>
    public float GetDirectionalLightIntensity() => _directionalLight.intensity;

    /// <summary>Задать цвет directional light.</summary>
    public void SetDirectionalLightColor(Color color) => _directionalLight.color = color;

    /// <summary>Текущий цвет directional light.</summary>
    public Color GetDirectionalLightColor() => _directionalLight.color;

    /// <summary>Задать горизонтальный угол directional light (yaw).</summary>
    public void SetDirectionalLightYaw(float value)
    {
        // Not clamped. The rotation is rebuilt from both stored angles, so changing yaw keeps the
        // vertical angle.
        _lightYaw = value;
        ApplyDirectionalLightRotation();
    }

    /// <summary>Текущий горизонтальный угол directional light.</summary>
    public float GetDirectionalLightYaw() => _lightYaw;

    /// <summary>
    /// Задать вертикальный угол directional light.
    /// </summary>
    public void SetDirectionalLightVertical(float value)
    {
        _lightVertical = value;
        ApplyDirectionalLightRotation();
    }

    /// <summary>Текущий вертикальный угол directional light.</summary>
    public float GetDirectionalLightVertical() => _lightVertical;

    /// <summary>Количество skybox'ов в списке</summary>
    public int GetSkyboxCount() => _runtimeSkyboxes.Count;

    /// <summary>Отображаемое имя skybox'а по индексу. Пустая строка, если имени нет.</summary>
    public string GetSkyboxName(int index)
    {
        // Checks against _skyboxes rather than the clones. Both lists have the same length after
        // BuildRuntimeSkyboxes.
        if (index < 0 || index >= _skyboxes.Count)
        {
            return string.Empty;
        }

        SkyboxEntry entry = _skyboxes[index];
        // The key is built from the lowercased name with spaces turned into underscores. For
        // example, "Blue Sky" becomes "model_editor.skybox.blue_sky". The raw name is passed as
        // the second argument.
        return entry == null || string.IsNullOrEmpty(entry.Name)
            ? string.Empty
            : ModelViewLocalization.Get("model_editor.skybox." + entry.Name.ToLowerInvariant().Replace(' ', '_'), entry.Name);
    }

    /// <summary>Переключить skybox по индексу.</summary>
    public void SetSkyboxIndex(int index)
    {
        // With no skyboxes the call does nothing, and RenderSettings.skybox is left as it was.
        if (_runtimeSkyboxes.Count == 0)
        {
            return;
        }

        // The index is clamped. With 3 skyboxes, 7 becomes 2 and -1 becomes 0. A slot without a
        // material sets RenderSettings.skybox to null.
        _currentSkyboxIndex = Mathf.Clamp(index, 0, _runtimeSkyboxes.Count - 1);
        RenderSettings.skybox = _runtimeSkyboxes[_currentSkyboxIndex];

        // Each clone is a separate material, so the stored exposure and tint are applied again
        // after switching.
        ApplySkyboxExposure();
        ApplySkyboxTint();
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>
    /// Выключить/включить текущий skybox.
    /// </summary>
    public void SetSkyboxEnabled(bool enabled)
    {
        if (enabled)
        {
            // Re-enabling selects the stored index again. Disabling keeps _currentSkyboxIndex, so
            // the same skybox comes back.
            SetSkyboxIndex(_currentSkyboxIndex);
        }
        else
        {
            RenderSettings.skybox = null;
            DynamicGI.UpdateEnvironment();
        }
    }

    /// <summary>Задать экспозицию текущего skybox'а (_Exposure или _Intensity шейдера).</summary>
    public void SetSkyboxExposure(float value)
    {
        // The value is kept even if the current clone cannot take it, and the next SetSkyboxIndex
        // applies it.
        _currentSkyboxExposure = value;
        ApplySkyboxExposure();
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>Задать тинт текущего skybox'а. Не все skybox'ы поддерживают тинтинг — к ним тинт не применяется.</summary>
    public void SetSkyboxTint(Color color)
    {
        _currentSkyboxTint = color;
        ApplySkyboxTint();
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>Может ли текущий skybox быть тинтован. Кастомные skybox'ы могут не поддерживать тинт из-за шейдера.</summary>
    public bool CanCurrentSkyboxBeTinted()
    {
        if (_currentSkyboxIndex < 0 || _currentSkyboxIndex >= _skyboxes.Count)
        {
            return false;
        }

        SkyboxEntry entry = _skyboxes[_currentSkyboxIndex];
        if (entry == null || !entry.AllowTint)
        {
            return false;
        }

        // Indexes the clone list using the bounds check on _skyboxes, so both lists must stay the
        // same length.
        Material runtimeSkybox = _runtimeSkyboxes[_currentSkyboxIndex];
        if (runtimeSkybox == null)
        {
            return false;
        }

        // Tintable only when the entry allows it and the shader exposes _Tint or _SkyTint.
        return runtimeSkybox.HasProperty("_Tint") || runtimeSkybox.HasProperty("_SkyTint");
    }

    #endregion


    #region Internal

    /// <summary>
    /// Применить вращение directional light из углов.
    /// </summary>
    private void ApplyDirectionalLightRotation()
    {
        // Vertical is the X angle and yaw the Y angle, with no roll. For example, (50, 30) tilts
        // the light 50 degrees and turns it 30 degrees about world up.
        _directionalLight.transform.rotation = Quaternion.Euler(_lightVertical, _lightYaw, 0f);
    }

    /// <summary>Клонировать skybox materials один раз перед изменением параметров рантайма.</summary>
    private void BuildRuntimeSkyboxes()
    {
        // Destroys clones from an earlier call so that a repeated Init does not leave them behind.
        ClearRuntimeSkyboxes();
        EnsureSkyboxEntriesFromConfig();

        for (int i = 0; i < _skyboxes.Count; i++)
        {
            SkyboxEntry entry = _skyboxes[i];
            if (entry == null || entry.Material == null)
            {
                // The null placeholder keeps clone indices aligned with _skyboxes.
                _runtimeSkyboxes.Add(null);
                continue;
            }

            // All runtime edits go to this copy, and the source asset keeps its values.
            Material runtimeMaterial = new Material(entry.Material);
            if (entry.AllowTint &&
                runtimeMaterial.HasProperty("_MainTex") &&
                runtimeMaterial.GetTexture("_MainTex") == null)
            {
                // Only the clone gets the white texture; the asset's empty _MainTex slot is
                // untouched.
                runtimeMaterial.SetTexture("_MainTex", Texture2D.whiteTexture);
            }

            _runtimeSkyboxes.Add(runtimeMaterial);
        }
    }

    /// <summary>
    /// Если в сцене не выставлены skybox'ы, то берем их из конфига.
    /// </summary>
    private void EnsureSkyboxEntriesFromConfig()
    {
        if (_config == null)
        {
            return;
        }

        // Config skyboxes are used only when the inspector list is empty. Any inspector entry
        // disables them entirely.
        if (_skyboxes.Count == 0)
        {
            if (_config.modelDefaultSkyboxMaterial != null)
            {
                // The default material is added first, so it becomes index 0.
                _skyboxes.Add(new SkyboxEntry
                {
                    Name = _config.modelDefaultSkyboxMaterial.name,
                    Material = _config.modelDefaultSkyboxMaterial,
                    AllowTint = true
                });
            }

            if (_config.modelSkyboxOptions != null)
            {
                for (int i = 0; i < _config.modelSkyboxOptions.Count; i++)
                {
                    Material material = _config.modelSkyboxOptions[i];
                    if (material == null)
                    {
                        continue;
                    }

                    // Compares by reference, so a default material that is also listed in the
                    // options appears only once. Null options are skipped.
                    bool exists = false;
                    for (int j = 0; j < _skyboxes.Count; j++)
                    {
                        SkyboxEntry entry = _skyboxes[j];
                        if (entry != null && entry.Material == material)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        _skyboxes.Add(new SkyboxEntry
                        {
                            Name = material.name,
                            Material = material,
                            AllowTint = true
                        });
                    }
                }
            }
        }
    }

    /// <summary>Применить экспозицию к текущему runtime-клону skybox.</summary>
    private void ApplySkyboxExposure()
    {
        Material runtimeSkybox = GetCurrentRuntimeSkybox();
        if (runtimeSkybox == null)
        {
            return;
        }

        // _Exposure wins when both properties exist. With neither, the exposure is only stored.
        if (runtimeSkybox.HasProperty("_Exposure"))
        {
            runtimeSkybox.SetFloat("_Exposure", _currentSkyboxExposure);
        }
        else if (runtimeSkybox.HasProperty("_Intensity"))
        {
            runtimeSkybox.SetFloat("_Intensity", _currentSkyboxExposure);
        }
    }

    /// <summary>Применить тинт к текущему runtime-клону skybox. Не все skybox'ы поддерживают тинт из-за шейдера.</summary>
    private void ApplySkyboxTint()
    {
        Material runtimeSkybox = GetCurrentRuntimeSkybox();
        if (runtimeSkybox == null)
        {
            return;
        }

        if (!CanCurrentSkyboxBeTinted())
        {
            return;
        }

        // _Tint goes through SceneSettingsOps; _SkyTint is set directly.
        if (runtimeSkybox.HasProperty("_Tint"))
        {
            SceneSettingsOps.ApplySkyTint(runtimeSkybox, _currentSkyboxTint);
        }
        else if (runtimeSkybox.HasProperty("_SkyTint"))
        {
            runtimeSkybox.SetColor("_SkyTint", _currentSkyboxTint);
        }
    }

    /// <summary>Вернуть текущий runtime skybox material по выбранному индексу.</summary>
    private Material GetCurrentRuntimeSkybox()
    {
        // Also returns null before Init and when the list is empty.
        if (_currentSkyboxIndex < 0 || _currentSkyboxIndex >= _runtimeSkyboxes.Count)
        {
            return null;
        }

        return _runtimeSkyboxes[_currentSkyboxIndex];
    }

    /// <summary>Уничтожить runtime-клоны skybox materials.</summary>
    private void ClearRuntimeSkyboxes()
    {
        for (int i = 0; i < _runtimeSkyboxes.Count; i++)
        {
            Material material = _runtimeSkyboxes[i];
            if (material != null)
            {
                // The list holds only clones made here, never the source assets.
                Destroy(material);
            }
        }

        _runtimeSkyboxes.Clear();
    }

    /// <summary>
    /// При уничтожении очищает runtime-клоны skybox materials.
    /// </summary>
    private void OnDestroy()
    {
        ClearRuntimeSkyboxes();
    }

    #endregion
}
