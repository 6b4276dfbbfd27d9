/*
 * Holds a graph asset reference, a hidden copy of it, a read-only graph instance exposed through
 * GraphInstance, an inspector toggle that shows the asset field, and a public GraphBaker.
 */
using GraphProcessor;
using DORVILIN.Editor.Attributes;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public class CodeCraftScenario : MonoBehaviour
    {
        [ShowIf("createFromGraphAsset", true)]
        [SerializeField] private BaseGraph graphAsset;
        [SerializeField, HideInInspector] private BaseGraph graphAssetCopy;
        [SerializeField, ReadOnly] private BaseGraph _graphInstance;
        [SerializeField] private bool createFromGraphAsset;
        public BaseGraph GraphInstance => _graphInstance;

        public GraphBaker GraphBaker;
    }
}
