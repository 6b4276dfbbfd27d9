/*
 * Managed components: a material lookup keyed by GameMaterialsType, and a request naming the type
 * to switch to.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Systems
{
    public enum GameMaterialsType { }

    public class GameMaterials : IComponentData
    {
        public Dictionary<GameMaterialsType, Material> Materials = new Dictionary<GameMaterialsType, Material>();
    }

    public class SwitchGameMaterialRequest : IComponentData
    {
        public GameMaterialsType Type;
    }
}
