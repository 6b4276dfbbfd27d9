using UnityEngine;

/// <summary>
/// Decodes a GLB byte blob and re-stages its loaded meshes into the scene hierarchy,
/// extracting the GLB's editor sidecar chunk (see <see cref="GlbChunkUtil"/>)
/// back into editor wrappers. A missing chunk degrades to plain model import.
/// </summary>
public static class SceneGlbImporter
{
    /// <summary>
    /// The sidecar chunk's type tag. Extraction and stripping must use the same value as the
    /// writing side.
    /// </summary>
    private const uint DocChunkType = 810833989u;

    /// <summary>
    /// Import a GLB blob: sidecar extraction, per-node re-staging, then group folders
    /// and scene-wide extras recreation (lights, camera, environment).
    /// Returns the number of node wrappers created (0 when the load fails).
    /// </summary>
    public static async Cysharp.Threading.Tasks.UniTask<int> ImportAsync(
        byte[] bytes,
        ModelAssetLoader loader,
        ModelSceneController sceneController,
        SceneDocument document,
        string displayName)
    {
        // Any missing dependency returns 0 before the scene is touched. displayName is passed
        // through unchecked.
        if (bytes == null || loader == null || sceneController == null || document == null)
        {
            return 0;
        }
        // Container unlock (no-op for plain GLBs).
        bytes = SceneContainer.Unlock(bytes);

        // Sidecar first — it travels in a GLB chunk, orthogonal to the glTF decode below.
        SceneSerializer.SceneDocDto dto = null;
        if (GlbChunkUtil.TryExtract(bytes, DocChunkType, out var escChunk))
        {
            // GLB chunks are padded to 4-byte boundaries, so trailing NUL or space padding is
            // trimmed before the JSON is parsed.
            dto = SceneSerializer.Deserialize(System.Text.Encoding.UTF8.GetString(escChunk).TrimEnd('\0', ' '));
        }
        // Strip always runs, so the glTF loader never sees the custom chunk, even when it failed
        // to parse.
        var strippedBytes = GlbChunkUtil.Strip(bytes, DocChunkType);

        var modelRoot = sceneController.ModelRoot;
        ModelAssetLoader.ModelLoadResult result;
        using (var ms = new System.IO.MemoryStream(strippedBytes))
        {
            result = await loader.LoadFromStreamAsync(ms, displayName, "glb", false, null, displayName, modelRoot);
        }
        if (result == null || result.Wrapper == null)
        {
            return 0;
        }

        // Re-stage children: detach the loaded meshes from the wrapper and register
        // them as editor-managed wrappers.
        var wrapper = result.Wrapper;
        // The loader grounds and centres a model; a scene's nodes keep the places they were exported at.
        wrapper.transform.localPosition = Vector3.zero;
        var stageRoot = wrapper.transform;

        // Group export wrapper: a GLB with several nodes may load under a single-root
        // wrapper — unwrap it one level so each node becomes its own model entry.
        if (dto != null && dto.models.Count > 1
            && stageRoot.childCount == 1
            && stageRoot.GetChild(0).childCount >= dto.models.Count)
        {
            stageRoot = stageRoot.GetChild(0);
        }
        // A snapshot keeps index i paired with dto.models[i] while nodes are destroyed or grouped
        // afterwards. Sidecar entries match nodes by position only.
        var nodeRoots = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in stageRoot)
        {
            nodeRoots.Add(child);
        }

        var createdCount = 0;
        var created = new System.Collections.Generic.List<(SceneObject, string groupId)>();
        var objectsById = new System.Collections.Generic.Dictionary<string, SceneObject>();
        for (var i = 0; i < nodeRoots.Count; i++)
        {
            var child = nodeRoots[i];
            var childGo = child.gameObject;
            var childName = childGo.name;
            // Null when there is no sidecar or the node index runs past its entries.
            var groupId = dto != null && i < dto.models.Count ? dto.models[i].groupId : null;
            // Matched by name substring. The carrier creates no entry and is not counted, but it
            // still uses up an index.
            if (childName.Contains("SkyboxCarrier"))
            {
                // Skybox carrier: recover the baked skybox, drop the carrier.
                ApplyBakedSkybox(childGo);
                Object.Destroy(childGo);
                continue;
            }

            // Primitive restore: a sidecar that knows this node is a lightweight
            // primitive respawns it natively instead of keeping the glTF import output.
            if (dto != null && i < dto.models.Count && dto.models[i].prim >= 0)
            {
                var eo = EditorServices.Get<SceneObjectController>();
                // Without the controller, the node falls through to the regular glTF path.
                if (eo != null)
                {
                    var xfm = nodeRoots[i];
                    var dtoOverrides = SceneSerializer.DtosToOverrides(dto.models[i].overrides);
                    var spawned = eo.SpawnPrimitiveFromData((PrimitiveType)dto.models[i].prim, xfm.position,
                        xfm.rotation, xfm.lossyScale, dtoOverrides, dto.models[i].name);
                    if (spawned != null)
                    {
                        var estObj = document.FindObject(spawned);
                        if (estObj != null)
                        {
                            created.Add((estObj, groupId));
                            if (!string.IsNullOrEmpty(dto.models[i].id))
                            {
                                // A repeated id overwrites the earlier object.
                                objectsById[dto.models[i].id] = estObj;
                            }
                        }
                    }
                    // The glTF node is removed and counted even when spawning or the document
                    // lookup gives nothing.
                    Object.Destroy(childGo);
                    createdCount++;
                    continue;
                }
            }

            // Register the node before it is reparented into its group.
            ComputeBounds(childGo, out var hasBounds, out var bounds);
            sceneController.AddRuntimeModelPlaced(childGo, hasBounds, bounds);

            // Falls back to the GameObject name when the sidecar name is empty.
            var estName = dto != null && i < dto.models.Count && !string.IsNullOrEmpty(dto.models[i].name)
                ? dto.models[i].name
                : childGo.name;
            var entry = document.Add(estName, childGo, hasBounds, bounds);
            created.Add((entry, groupId));
            if (dto != null && i < dto.models.Count && !string.IsNullOrEmpty(dto.models[i].id))
            {
                objectsById[dto.models[i].id] = entry;
            }
            if (dto != null && i < dto.models.Count)
            {
                SceneSerializer.ApplyToEntry(dto.models[i], entry);
                // Overrides are applied after the sidecar state has been copied onto the entry.
                OverrideApplier.ApplyAll(entry);
            }
            createdCount++;
        }

        // Recreate group folders and reparent members after all roots exist.
        var groupMap = dto != null
            ? SceneSerializer.RebuildGroups(document, dto.groups, sceneController.ModelRoot)
            : new System.Collections.Generic.Dictionary<string, GroupObject>();
        for (var i = 0; i < created.Count; i++)
        {
            SceneSerializer.ReparentIntoGroup(groupMap, created[i].Item1, created[i].Item2);
        }

        // The emptied wrapper goes; its glTF import resources are handed to the
        // scene controller, since the meshes live on as our roots above.
        var importHandle = wrapper.GetComponent<GltfImportHandle>();
        var gltfImport = importHandle != null ? importHandle.Release() : null;
        Object.Destroy(wrapper);
        if (gltfImport != null)
        {
            sceneController.RegisterImportedResources(gltfImport);
        }

        // Scene-wide extras: lights, camera, environment and per-object extras.
        if (dto != null)
        {
            SceneSerializer.RecreateExtras(dto.lights, dto.camera, dto.environment, groupMap);
            foreach (var kv in groupMap)
            {
                // Group ids join object ids so extras can target groups. On a clash the group
                // wins.
                objectsById[kv.Key] = kv.Value;
            }
            SceneSerializer.ApplyObjectExtras(objectsById, dto.interactions, dto.colliders,
                dto.useLabels, dto.variantSwitchers, dto.visToggles,
                dto.poseCyclers, dto.animCyclers, dto.sequences, dto.stateCyclers, dto.subModels);
        }

        // Frame + environment framing for the freshly recovered models.
        sceneController.FrameRuntimeModels();
        // Counts primitives and meshes only, not the skybox carrier or group folders.
        return createdCount;
    }

    /// <summary>
    /// Inverse of the exporter's skybox carrier: the carrier's texture is copied into
    /// a readable horizontal strip, rebuilt into a cubemap for the skybox material,
    /// and assigned to <see cref="SceneSettings.SkyboxSource"/>.
    /// </summary>
    private static void ApplyBakedSkybox(GameObject carrier)
    {
        var renderer = carrier.GetComponentInChildren<Renderer>();
        var sourceTex = renderer != null ? MaterialSlots.MainTextureOf(renderer.sharedMaterial) : null;
        // With no renderer or main texture, the skybox is left as it was.
        if (sourceTex == null)
        {
            return;
        }
        // Readable copy — compressed/GPU-only textures are not CPU-addressable.
        var rt = RenderTexture.GetTemporary(sourceTex.width, sourceTex.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(sourceTex, rt);
        // ReadPixels reads from RenderTexture.active, so the previous target is saved and
        // restored.
        var savedActive = RenderTexture.active;
        RenderTexture.active = rt;
        var strip = new Texture2D(sourceTex.width, sourceTex.height, TextureFormat.RGBA32, false)
        {
            name = "SkyboxStrip"
        };
        strip.ReadPixels(new Rect(0f, 0f, sourceTex.width, sourceTex.height), 0, 0);
        strip.Apply();
        RenderTexture.active = savedActive;
        RenderTexture.ReleaseTemporary(rt);
        var cube = CubemapBuilder.FromHorizontalStrip(strip);
        var skyMat = RenderSettings.skybox;
        // Only a skybox material with a _Tex slot receives the cubemap. The settings are updated
        // either way.
        if (cube != null && skyMat != null && skyMat.HasProperty("_Tex"))
        {
            skyMat.SetTexture("_Tex", cube);
        }
        var settings = EditorServices.Get<SceneSettings>();
        if (settings != null)
        {
            settings.SkyboxSource = strip;
            settings.PresetIndex = -1;
        }
        // Refreshes ambient and reflection lighting from the new skybox.
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>
    /// The union of world-space renderer bounds, skipping OutlineHull renderers so outlines don't
    /// enlarge it. hasBounds stays false when no renderer qualifies.
    /// </summary>
    private static void ComputeBounds(GameObject go, out bool hasBounds, out Bounds bounds)
    {
        hasBounds = false;
        bounds = default;
        var renderers = go.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == null || renderers[i].GetComponent<OutlineHull>() != null)
            {
                continue;
            }
            // The first renderer seeds the bounds. Encapsulating into default would pull the world
            // origin into the box.
            if (!hasBounds)
            {
                bounds = renderers[i].bounds;
                hasBounds = true;
            }
            else
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }
    }
}
