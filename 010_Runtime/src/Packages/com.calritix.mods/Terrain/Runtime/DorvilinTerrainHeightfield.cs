/*
 * Per-GameObject holder for a TerrainData asset, a physics material and include and exclude layer
 * values as plain ints, all hidden from the Inspector.
 */
using UnityEngine;

namespace CalriTix.TerrainTools {
// Heightfield collision settings backed by a TerrainData asset.
[DisallowMultipleComponent]
[AddComponentMenu( "" )]
public sealed class DorvilinTerrainHeightfield: MonoBehaviour {
    [HideInInspector] public TerrainData     terrainData;
    [HideInInspector] public PhysicsMaterial material;
    [HideInInspector] public int includeLayers;
    [HideInInspector] public int excludeLayers;
}
}
