/*
 * Stores a generated root object, two saved enabled flags and an asset path on one GameObject,
 * hidden from the Inspector and menus.
 */
using UnityEngine;

namespace CalriTix.TerrainTools {
[DisallowMultipleComponent]
[AddComponentMenu( "" )]
public sealed class DorvilinTerrainConversion: MonoBehaviour {
    [HideInInspector] public GameObject generatedRoot;
    [HideInInspector] public bool       terrainWasEnabled;
    [HideInInspector] public bool       colliderWasEnabled;
    [HideInInspector] public string     assetPath;
}
}
