using System;
using UnityEngine;
using Unity.Entities;
using Unity.Entities.Serialization;

/// <summary>
/// Adds this asset to the editor's Create menu, with EntityPrefab as the default file name.
/// </summary>
[CreateAssetMenu(menuName = "CreateInteractivData", fileName = "EntityPrefab")]
public class EntityPrefabsSO : ScriptableObject
{
    public GameObject[] References;
}

/// <summary>
/// Данные интерактивного инструмента:
/// - Name / Position: имя и позиция.
/// - PrefabReference: ссылка на сабсцену с префабом и его EntityGuid.
/// </summary>
[Serializable]
public class Interactiv
{
    public string Name;
    public Vector3 Position;
    public EntityPrefabReference PrefabReference;
}
