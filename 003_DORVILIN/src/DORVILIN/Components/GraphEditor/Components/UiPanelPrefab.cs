/*
 * Managed class component holding a GameObject prefab, with a preserved parameterless constructor.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Components
{
    public sealed class UiPanelPrefab : IComponentData
    {
        public GameObject Prefab;

        [Preserve]
        public UiPanelPrefab()
        {
        }
    }
}
