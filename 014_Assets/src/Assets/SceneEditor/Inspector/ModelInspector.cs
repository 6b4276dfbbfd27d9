/*
 * Shows the material of one slot of the selected model in an inspector panel. Getters read the
 * primary object's current slot: the override stored on its document entry comes first, then
 * properties of the renderer's shared material, then a fixed default. Slot lists come from
 * MaterialSlots.Collect on the primary selection root. They are rebuilt whenever the selection
 * changes, and each rebuild narrows the slot selection back to the current slot. Setters go
 * through EditEachSelected, which edits and applies overrides on every selected slot index of
 * every selected object and records the before/after clones as one undo step. Rebound fires after
 * slot-list or slot-selection changes so the panel can refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Инспектор выбранной модели — материал <b>отдельного слота</b>, а не всего объекта.
/// Слоты перечисляются в порядке обхода рендереров корня (<see cref="MaterialSlots.Collect"/>),
/// и тот же индекс использует <see cref="OverrideApplier"/> при применении.
/// Индекс хранится, а не имя: имена слотов не уникальны.<br/>
/// Multi-выделение: геттеры — ТОЛЬКО primary-слот primary-объекта; сеттеры — каждый выбранный слот
/// КАЖДОГО выбранного объекта; <see cref="SharedValue{T}"/> сообщает о различающихся значениях.
/// </summary>
public class ModelInspector : MonoBehaviour
{
    /// <summary>
    /// Set in the scene or, when empty, resolved from EditorServices in OnEnable; its Selection,
    /// Document and Undo are used by the rest of the class.
    /// </summary>
    [SerializeField]
    private RuntimeModelIo _editor;
    private SelectionService _selection;
    private SceneDocument _document;
    /// <summary>
    /// Index into _slots that the getters read; kept between 0 and _slots.Count-1, or 0 when there
    /// are no slots. SharedValue moves it for a while and then restores it.
    /// </summary>
    private int _slotIndex;
    /// <summary>
    /// Slots of the primary object only; every other selected object has its slot list collected
    /// anew on each edit.
    /// </summary>
    private readonly List<MaterialSlots.Slot> _slots = new();
    /// <summary>
    /// Holds no duplicate indices and contains _slotIndex after Rebuild, SetSlot and
    /// SetSlotSelection.
    /// </summary>
    private readonly List<int> _selectedSlots = new();
    public bool HasSelection => _selection != null && _selection.HasSelection;

    /// <summary>Число слотов выбранной модели.</summary>
    public int SlotCount => _slots.Count;
    /// <summary>Текущий слот (primary-слот выделения).</summary>
    public int SlotIndex => _slotIndex;
    /// <summary>Индексы слотов под активным выделением; <see cref="SlotIndex"/> входит всегда.</summary>
    public System.Collections.Generic.IReadOnlyList<int> SelectedSlots => _selectedSlots;

    /// <summary>
    /// Subscribes to selection changes and rebuilds at once, so a selection made before enabling is
    /// shown immediately.
    /// </summary>
    private void OnEnable()
    {
        if (_editor == null)
            _editor = EditorServices.Get<RuntimeModelIo>();
        if (_editor != null)
        {
            _selection = _editor.Selection;
            _document = _editor.Document;
            _selection.SelectionChanged += Rebuild;
            Rebuild();
        }
    }

    /// <summary>
    /// Pairs with the subscription in OnEnable, so a disabled inspector stops rebuilding on
    /// selection changes.
    /// </summary>
    private void OnDisable()
    {
        if (_selection != null)
            _selection.SelectionChanged -= Rebuild;
    }

    /// <summary>
    /// Document entry whose root is the primary selected object, or null if the document, selection
    /// or primary is missing; CurrentOverride reads overrides from it.
    /// </summary>
    private ModelEntry PrimaryEntry
    {
        get
        {
            if (_document == null || _selection == null || _selection.Primary == null) return null;
            return _document.FindByRoot(_selection.Primary);
        }
    }

    /// <summary>Пересобирает слоты primary-объекта; выбор слотов сводится к текущему слоту.</summary>
    private void Rebuild()
    {
        _slots.Clear();
        var root = _selection != null ? _selection.Primary : null;
        if (root != null)
            _slots.AddRange(MaterialSlots.Collect(root));
        // The previous index is kept but clamped to the new list: slot 5 on a model with 3 slots
        // becomes 2, and no slots gives 0.
        _slotIndex = _slots.Count > 0 ? Mathf.Clamp(_slotIndex, 0, _slots.Count - 1) : 0;
        // Earlier multi-slot choices are dropped because their indices belonged to the previous
        // object's slot list.
        _selectedSlots.Clear(); _selectedSlots.Add(_slotIndex);
        Rebound?.Invoke();
    }

    /// <summary>Значение общего поля с флагом <paramref name="mixed"/>: среди
    /// <see cref="SelectedSlots"/> значения различны ⇒ поле показывает пустоту, не «первый слот».
    /// Одно выделение — значение primary-слота.</summary>
    public T SharedValue<T>(Func<T> getter, out bool mixed)
    {
        mixed = false;
        // Read at the current _slotIndex, so the return value is always the primary slot's value,
        // even when mixed is set.
        var first = getter();
        if (_selectedSlots.Count <= 1) return first;
        // The getter reads _slotIndex through CurrentOverride and CurrentMaterial, so the loop
        // points _slotIndex at each selected slot and restores it afterwards. Only the primary
        // object's slots are compared.
        int original = _slotIndex;
        var cmp = EqualityComparer<T>.Default;
        bool seen = false; T prev = default;
        // Each value is compared with the first one read; metallic values 0.2, 0.2, 0.7 set mixed
        // on the third and stop the loop.
        for (int i = 0; i < _selectedSlots.Count; i++)
        {
            _slotIndex = _selectedSlots[i];
            var v = getter();
            if (!seen) { prev = v; seen = true; }
            else if (!cmp.Equals(v, prev)) { mixed = true; break; }
        }
        _slotIndex = original;
        return first;
    }

    /// <summary>Панель указала выбор слотов: индексы вне диапазона не входят;
    /// <paramref name="primary"/> — рабочий слот, обязательно входит в выбор.</summary>
    public void SetSlotSelection(List<int> slots, int primary)
    {
        // Out-of-range and repeated indices are skipped: {1, 1, 7} on 3 slots gives {1}. A null
        // list leaves only the primary.
        _selectedSlots.Clear();
        if (slots != null)
            for (int i = 0; i < slots.Count; i++)
                if (slots[i] >= 0 && slots[i] < _slots.Count && !_selectedSlots.Contains(slots[i]))
                    _selectedSlots.Add(slots[i]);
        // primary is clamped rather than rejected, and it is appended if the panel's list lacked
        // it.
        _slotIndex = _slots.Count > 0 ? Mathf.Clamp(primary, 0, _slots.Count - 1) : 0;
        if (!_selectedSlots.Contains(_slotIndex)) _selectedSlots.Add(_slotIndex);
        Rebound?.Invoke();
    }

    /// <summary>Runtime-материал слота (превью выбранного слота).</summary>
    public Material SlotMaterial(int index)
    {
        // Accepts any slot index and, unlike CurrentMaterial, also guards against a null
        // sharedMaterials array. Returns null for a missing renderer or a sub-material index past
        // the array.
        if (index < 0 || index >= _slots.Count) return null;
        var slot = _slots[index];
        var mats = slot.Renderer != null ? slot.Renderer.sharedMaterials : null;
        return mats != null && slot.Index >= 0 && slot.Index < mats.Length ? mats[slot.Index] : null;
    }

    // ═══ Slot / header ════════════════════════════════════════════════════════

    /// <summary>Имена слотов (header readout). Пусто — нет выбранной модели.</summary>
    public System.Collections.Generic.List<string> SlotNames()
    {
        // Builds a new list on every call, in _slots order; names can repeat, so a name's position
        // is its slot index.
        var names = new System.Collections.Generic.List<string>(_slots.Count);
        for (int i = 0; i < _slots.Count; i++) names.Add(_slots[i].Name);
        return names;
    }

    public void SetSlot(int index)
    {
        // Clamps the same way as Rebuild and replaces any multi-slot selection with this single
        // slot.
        _slotIndex = _slots.Count > 0 ? Mathf.Clamp(index, 0, _slots.Count - 1) : 0;
        _selectedSlots.Clear(); _selectedSlots.Add(_slotIndex); // клик слота — обычный выбор
        Rebound?.Invoke();
    }

    // ═══ GET — базовые поля материала ═════════════════════════════════════════
    // Эффективные значения ТЕКУЩЕГО слота: оверрайд (если задан) ?? рендерный материал
    // (URP-свойства, затем glTF-свойства), иначе — дефолт шейдера.

    public Color GetBaseColor()
    {
        var over = CurrentOverride();
        if (over != null && over.BaseColor.HasValue) return over.BaseColor.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            // The first property that exists wins: URP naming, then built-in, then glTF. If none
            // exists, the result is white.
            if (mat.HasProperty("_BaseColor")) return mat.GetColor("_BaseColor");
            if (mat.HasProperty("_Color")) return mat.GetColor("_Color");
            if (mat.HasProperty("baseColorFactor")) return mat.GetColor("baseColorFactor");
        }
        return Color.white;
    }

    public float GetMetallic()
    {
        var over = CurrentOverride();
        if (over != null && over.Metallic.HasValue) return over.Metallic.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_Metallic")) return mat.GetFloat("_Metallic");
            if (mat.HasProperty("metallicFactor")) return mat.GetFloat("metallicFactor");
        }
        return 0f;
    }

    public float GetSmoothness()
    {
        var over = CurrentOverride();
        if (over != null && over.Smoothness.HasValue) return over.Smoothness.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_Smoothness")) return mat.GetFloat("_Smoothness");
            if (mat.HasProperty("_Glossiness")) return mat.GetFloat("_Glossiness");
            // glTF-style roughness is inverted into smoothness, so roughnessFactor 0.3 reads as
            // 0.7.
            if (mat.HasProperty("roughnessFactor")) return 1f - mat.GetFloat("roughnessFactor");
        }
        return 0.5f;
    }

    public Color GetEmission()
    {
        var over = CurrentOverride();
        if (over != null && over.EmissionColor.HasValue) return over.EmissionColor.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_EmissionColor")) return mat.GetColor("_EmissionColor");
            if (mat.HasProperty("emissiveFactor")) return mat.GetColor("emissiveFactor");
        }
        return Color.black;
    }

    public float GetCutoff()
    {
        var over = CurrentOverride();
        if (over != null && over.AlphaCutoff.HasValue) return over.AlphaCutoff.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_Cutoff")) return mat.GetFloat("_Cutoff");
            if (mat.HasProperty("_AlphaClipThreshold")) return mat.GetFloat("_AlphaClipThreshold");
            if (mat.HasProperty("alphaCutoff")) return mat.GetFloat("alphaCutoff");
        }
        return 0.5f;
    }

    /// <summary>0 — непрозрачный, 1 — прозрачный, 2 — альфа-отсечение.</summary>
    public int GetSurfaceMode()
    {
        var over = CurrentOverride();
        if (over != null && over.SurfaceMode.HasValue) return over.SurfaceMode.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            // Keywords are checked before the _Surface property and the queue; if both keywords
            // are enabled, transparent wins over alpha test.
            if (mat.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT")) return 1;
            if (mat.IsKeywordEnabled("_ALPHATEST_ON")) return 2;
            // A _Surface value above 0.5 counts as transparent, so 1 returns 1 and 0 falls through
            // to the render-queue check.
            if (mat.HasProperty("_Surface") && mat.GetFloat("_Surface") > 0.5f) return 1;
            // Unity's Transparent queue starts at 3000 and AlphaTest at 2450: queue 3000 gives 1,
            // 2450 gives 2, 2000 gives 0.
            int queue = mat.renderQueue;
            if (queue >= 3000) return 1;
            if (queue >= 2450 && queue < 2500) return 2;
        }
        return 0;
    }

    public float GetOpacity()
    {
        var over = CurrentOverride();
        if (over != null && over.Opacity.HasValue) return over.Opacity.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            // Reads the alpha of the same property GetBaseColor uses, in the same fallback order.
            if (mat.HasProperty("_BaseColor")) return mat.GetColor("_BaseColor").a;
            if (mat.HasProperty("_Color")) return mat.GetColor("_Color").a;
            if (mat.HasProperty("baseColorFactor")) return mat.GetColor("baseColorFactor").a;
        }
        return 1f;
    }

    public float GetEmissionIntensity()
    {
        var over = CurrentOverride();
        // Only the override is read and no material property is consulted, so without an override
        // the result is 1.
        return over != null && over.EmissionIntensity.HasValue ? over.EmissionIntensity.Value : 1f;
    }

    public float GetNormalScale()
    {
        var over = CurrentOverride();
        if (over != null && over.NormalScale.HasValue) return over.NormalScale.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_BumpScale")) return mat.GetFloat("_BumpScale");
            if (mat.HasProperty("normalScale")) return mat.GetFloat("normalScale");
        }
        return 1f;
    }

    public float GetOcclusion()
    {
        var over = CurrentOverride();
        if (over != null && over.Occlusion.HasValue) return over.Occlusion.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_OcclusionStrength")) return mat.GetFloat("_OcclusionStrength");
            if (mat.HasProperty("occlusionStrength")) return mat.GetFloat("occlusionStrength");
        }
        return 1f;
    }

    public Vector2 GetTiling()
    {
        var over = CurrentOverride();
        if (over != null && over.Tiling.HasValue) return over.Tiling.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            if (mat.HasProperty("_BaseMap")) return mat.GetTextureScale("_BaseMap");
            if (mat.HasProperty("_MainTex")) return mat.GetTextureScale("_MainTex");
            if (mat.HasProperty("baseColorTexture")) return mat.GetTextureScale("baseColorTexture");
        }
        return Vector2.one;
    }

    public bool GetDoubleSided()
    {
        var over = CurrentOverride();
        if (over != null && over.DoubleSided.HasValue) return over.DoubleSided.Value;
        var mat = CurrentMaterial();
        if (mat != null)
        {
            // Double-sided means culling is off, i.e. a value of 0; any front or back culling
            // value reads as single-sided.
            if (mat.HasProperty("_Cull")) return Mathf.Approximately(mat.GetFloat("_Cull"), 0f);
            if (mat.HasProperty("_CullMode")) return Mathf.Approximately(mat.GetFloat("_CullMode"), 0f);
        }
        return false;
    }

    /// <summary>0 — стандартный шейдер, 1 — toon.</summary>
    public int GetShaderMode()
    {
        var over = CurrentOverride();
        if (over != null && over.ShaderMode.HasValue) return over.ShaderMode.Value;
        var mat = CurrentMaterial();
        // Toon mode is detected only by an exact match on one shader name; any other shader, or no
        // material, gives 0.
        return mat != null && mat.shader != null && mat.shader.name == "DORVILIN/ModelView/Toon" ? 1 : 0;
    }

    // ═══ SET — слот/оверрайд/карты ═══════════════════════════════════════════

    public void SetBaseColor(Color c) => EditEachSelected(ov => ov.BaseColor = c);
    /// <summary>
    /// Values are clamped before they are stored: SetMetallic(1.4) stores 1 and SetSurfaceMode(5)
    /// stores 2. Colors, normal scale and tiling are stored as given.
    /// </summary>
    public void SetMetallic(float v) => EditEachSelected(ov => ov.Metallic = Mathf.Clamp01(v));
    public void SetSmoothness(float v) => EditEachSelected(ov => ov.Smoothness = Mathf.Clamp01(v));
    public void SetEmission(Color c) => EditEachSelected(ov => ov.EmissionColor = c);
    public void SetCutoff(float v) => EditEachSelected(ov => ov.AlphaCutoff = Mathf.Clamp01(v));
    public void SetSurfaceMode(int mode) => EditEachSelected(ov => ov.SurfaceMode = Mathf.Clamp(mode, 0, 2));
    public void SetOpacity(float v) => EditEachSelected(ov => ov.Opacity = Mathf.Clamp01(v));
    /// <summary>
    /// Only floored at 0, so intensities above 1 are kept.
    /// </summary>
    public void SetEmissionIntensity(float v) => EditEachSelected(ov => ov.EmissionIntensity = Mathf.Max(0f, v));
    public void SetNormalScale(float v) => EditEachSelected(ov => ov.NormalScale = v);
    public void SetOcclusion(float v) => EditEachSelected(ov => ov.Occlusion = Mathf.Clamp01(v));
    public void SetTiling(Vector2 t) => EditEachSelected(ov => ov.Tiling = t);
    public void SetDoubleSided(bool on) => EditEachSelected(ov => ov.DoubleSided = on);
    public void SetShaderMode(int mode) => EditEachSelected(ov => ov.ShaderMode = Mathf.Clamp(mode, 0, 1));

    /// <summary>
    /// Map ids come from the override alone; without one these return null and nothing is derived
    /// from the material.
    /// </summary>
    public string GetBaseMapId() => CurrentOverride()?.BaseMapId;
    public string GetNormalMapId() => CurrentOverride()?.NormalMapId;
    public string GetEmissionMapId() => CurrentOverride()?.EmissionMapId;

    public void SetBaseMapId(string id) => EditEachSelected(ov => ov.BaseMapId = id);
    public void SetNormalMapId(string id) => EditEachSelected(ov => ov.NormalMapId = id);
    public void SetEmissionMapId(string id) => EditEachSelected(ov => ov.EmissionMapId = id);

    /// <summary>Добавляет текстуру в библиотеку документа и пишет её в автосохранение; возвращает id.</summary>
    public string AddTexture(byte[] bytes, string name)
    {
        // Returns null when there is no document. The bytes go to autosave only when the library
        // returned a non-empty id.
        if (_document == null) return null;
        string id = _document.Library.AddTexture(bytes, name);
        if (!string.IsNullOrEmpty(id))
            AutosaveStore.WriteLibAsset(id, bytes, null);
        return id;
    }

    public Texture2D GetTexturePreview(string id)
    {
        if (_document == null || string.IsNullOrEmpty(id)) return null;
        return _document.Library.GetTexture(id);
    }

    /// <summary>Применяет <paramref name="edit"/> КО ВСЕМ выбранным слотам всех выбранных объектов:
    /// одна EditMaterialCommand на слот, несколько слотов — одной CompositeCommand (одна undo-запись).</summary>
    private void EditEachSelected(Action<MaterialOverride> edit)
    {
        if (_selection == null || _document == null) return;
        var selected = _selection.Selected;
        var edits = new List<IEditorCommand>();
        // The outer loop runs per slot index and the inner loop per selected object, so each
        // command covers one slot index on every object that has that slot.
        for (int s = 0; s < _selectedSlots.Count; s++)
        {
            int slotIndex = _selectedSlots[s];
            var entries = new List<ModelEntry>();
            var befores = new List<MaterialOverride>();
            var afters = new List<MaterialOverride>();
            string name = null;
            for (int i = 0; i < selected.Count; i++)
            {
                var entry = _document.FindByRoot(selected[i]);
                if (entry == null) continue;
                // The primary reuses the cached _slots; any object with fewer slots than slotIndex
                // is skipped.
                var slots = selected[i] == _selection.Primary ? _slots : MaterialSlots.Collect(selected[i]);
                if (slotIndex < 0 || slotIndex >= slots.Count) continue;
                var slot = slots[slotIndex];
                // Ends up as the last included object's slot name, although objects may name the
                // same index differently.
                name = slot.Name;
                // Cloned before GetOrCreateOverride, so undo can tell a missing override (null)
                // from an existing one; after creation the entry would always have one.
                var before = entry.FindOverride(slotIndex);
                befores.Add(before != null ? before.Clone() : null);
                var over = entry.GetOrCreateOverride(slotIndex, slot.Name);
                // Edits, applies to the renderer, then snapshots, so the after clone holds this
                // edit together with earlier override values.
                edit(over);
                OverrideApplier.Apply(entry, slot, over);
                afters.Add(over.Clone());
                entries.Add(entry);
            }
            // A slot index that matched no selected object produces no command.
            if (entries.Count > 0)
                edits.Add(new EditMaterialCommand(entries, slotIndex, name, befores, afters));
        }
        // A single command is recorded directly. Several are wrapped in one CompositeCommand, so a
        // single undo reverts every slot.
        if (edits.Count > 0 && _editor != null)
            _editor.Undo.Record(edits.Count == 1 ? edits[0] : new CompositeCommand(edits));
    }

    /// <summary>Оверрайд текущего слота primary-объекта.</summary>
    private MaterialOverride CurrentOverride()
    {
        var entry = PrimaryEntry;
        // Checked against the primary's slot list; the override is then found by index, not by
        // slot name.
        if (entry == null || _slotIndex < 0 || _slotIndex >= _slots.Count) return null;
        return entry.FindOverride(_slotIndex);
    }

    /// <summary>Рендерный материал текущего слота.</summary>
    private Material CurrentMaterial()
    {
        // Returns the renderer's shared material at the slot's sub-material index, or null if the
        // renderer is gone or the index exceeds its materials.
        if (_slotIndex < 0 || _slotIndex >= _slots.Count) return null;
        var slot = _slots[_slotIndex];
        if (slot.Renderer == null) return null;
        var mats = slot.Renderer.sharedMaterials;
        return slot.Index >= 0 && slot.Index < mats.Length ? mats[slot.Index] : null;
    }

    /// <summary>
    /// Raised by Rebuild, SetSlot and SetSlotSelection, not by the value setters, which leave the
    /// slot layout unchanged.
    /// </summary>
    public event Action Rebound;
}
