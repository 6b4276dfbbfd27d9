using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Запись об одной загруженной модели в model-сцене.
/// Хранит корень модели, её границы и переопределения материалов.
/// </summary>
public class ModelEntry : SceneObject
{
    #region Вью

    /// <summary>
    /// Тип объекта сцены — модель.
    /// </summary>
    public override SceneObjectKind Kind => SceneObjectKind.Model;

    /// <summary>
    /// Bounds is a struct with no empty state, so HasBounds says whether it holds a real
    /// measurement.
    /// </summary>
    public bool HasBounds;
    public Bounds Bounds;

    /// <summary>
    /// Исходник модели для подписи во вьюхе (путь для local, URL для remote, имя файла для архива).
    /// </summary>
    public string SourceFileName;

    /// <summary>
    /// Идентификатор ассета модели для сохранения.
    /// </summary>
    public string AssetId;

    /// <summary>
    /// Смещение дочернего корня модели после центрирования относительно pivot.
    /// </summary>
    public Vector3 PivotChildShift;

    /// <summary>
    /// Тип примитива, если модель — примитив; иначе пусто.
    /// </summary>
    public PrimitiveType? PrimitiveType;

    #endregion


    #region Materials

    /// <summary>
    /// Переопределения материалов этой модели по слотам.
    /// </summary>
    public readonly List<MaterialOverride> Overrides = new List<MaterialOverride>();

    /// <summary>
    /// Материалы, созданные переопределениями для этой модели.
    /// </summary>
    public readonly HashSet<Material> OwnedMaterials = new HashSet<Material>();

    /// <summary>
    /// Исходный материал для каждого созданного материала — нужен для сброса.
    /// </summary>
    public readonly Dictionary<Material, Material> PristineByOwned = new Dictionary<Material, Material>();

    #endregion


    /// <summary>
    /// Only the inherited Id, DisplayName and Root and the bounds are set here. SourceFileName,
    /// AssetId, PivotChildShift and PrimitiveType keep their defaults until the caller fills them.
    /// </summary>
    public ModelEntry(string id, string displayName, GameObject root,
        bool hasBounds, Bounds bounds)
    {
        Id = id;
        DisplayName = displayName;
        Root = root;
        HasBounds = hasBounds;
        Bounds = bounds;
    }


    /// <summary>
    /// Вернуть описание переопределения для слота; создаёт при отсутствии.
    /// </summary>
    public MaterialOverride GetOrCreateOverride(int slotIndex, string slotKey)
    {
        // Matches on SlotIndex alone. If overrides are only added here, there is at most one per
        // slot index.
        for (int i = 0; i < Overrides.Count; i++)
            if (Overrides[i].SlotIndex == slotIndex) return Overrides[i];

        // SlotKey is stored only on creation. A later call with the same index and a different key
        // returns the existing entry unchanged.
        MaterialOverride created = new MaterialOverride { SlotIndex = slotIndex, SlotKey = slotKey };
        Overrides.Add(created);
        return created;
    }

    /// <summary>
    /// Вернуть описание переопределения для слота или null, если его нет — не создаёт.
    /// </summary>
    public MaterialOverride FindOverride(int slotIndex)
    {
        for (int i = 0; i < Overrides.Count; i++)
            if (Overrides[i].SlotIndex == slotIndex) return Overrides[i];
        return null;
    }
}
