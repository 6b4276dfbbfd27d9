/*
 * Holds three groups of terrain GPU data in a saveable asset: per-layer texture arrays with a
 * parameter texture, base albedo and normal textures, and per-prefab impostor entries, each group
 * carrying its own hash string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalriTix.TerrainTools {
/* *
 * A ScriptableObject cache of GPU-side terrain data, keyed by content hashes.
 */
public sealed class DorvilinTerrainGpuCache: ScriptableObject {
    public string        layersHash;
    public Texture2DArray albedo;
    public Texture2DArray normals;
    public Texture2DArray masks;
    public Texture2D     layerParams;
    public bool          hasNormals;
    public bool          hasMasks;

    public string     controlsHash;
    public Texture2D baseAlbedo;
    public Texture2D baseNormal;

    /// <summary>
    /// Starts as an empty list, so a freshly created asset never holds a null list.
    /// </summary>
    public List< Impostor > impostors = new List< Impostor >();

    /// <summary>
    /// Marked serializable so Unity saves each entry inline inside the cache asset.
    /// </summary>
    [Serializable]
    public sealed class Impostor {
        public GameObject prefab;
        public string     hash;
        public Mesh       mesh;
        public Material   material;
        public Texture2D  atlas;
    }
}
}
