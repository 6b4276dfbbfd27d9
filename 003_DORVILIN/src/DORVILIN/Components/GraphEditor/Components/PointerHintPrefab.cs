/*
 * Managed class component holding a GameObject prefab; Preserve keeps its parameterless
 * constructor from being stripped.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Components
{
    public sealed class PointerHintPrefab : IComponentData
    {
        public GameObject Prefab;

        [Preserve]
        public PointerHintPrefab()
        {
        }
    }
}
