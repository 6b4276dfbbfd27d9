/// <summary>
/// Turns a SceneDocument into GLB bytes in one of three ways. Project mode hands the document to
/// ProjectSceneExporter, passthrough reuses a single imported GLB asset's original bytes, and the
/// general path writes the active model and prefab roots through GlbExporter. Both GLB paths then
/// add a JSON chunk of editor data (objects, lights, camera, environment, sun). They may also wrap
/// the result with SceneContainer.Pack for locking or an embedded JPG preview. The general path
/// changes the live scene for the write and undoes each change afterwards, including when the write
/// throws: it hides helper renderers, lifts grouped roots out of group folders, adds a skybox
/// carrier quad and downscales textures.
/// </summary>
public static class SceneGlbExporter
{
    /// <summary>
    /// Chunk type under which the serialized editor document is added; SceneGlbImporter extracts
    /// and strips chunks of this same type, so the two values must stay equal.
    /// </summary>
    private const uint DocChunkType = 810833989u;

    /// <summary>
    /// Deactivates each renderer GameObject under the document's object roots that is an editor
    /// helper or carries an OutlineHull, so it stays out of the GLB and the preview. Inactive
    /// children are searched too, but ones already inactive are skipped, so the returned list holds
    /// only what this call switched off and RestoreEditorChrome wakes nothing that was off before.
    /// </summary>
    private static System.Collections.Generic.List<UnityEngine.GameObject> HideEditorChrome(SceneDocument doc)
    {
        var hidden = new System.Collections.Generic.List<UnityEngine.GameObject>();
        if (doc == null)
        {
            return hidden;
        }
        for (var i = 0; i < doc.Objects.Count; i++)
        {
            var root = doc.Objects[i] != null ? doc.Objects[i].Root : null;
            if (root == null)
            {
                continue;
            }
            var renderers = root.GetComponentsInChildren<UnityEngine.Renderer>(true);
            for (var r = 0; r < renderers.Length; r++)
            {
                var rr = renderers[r];
                if (rr == null || !rr.gameObject.activeSelf)
                {
                    continue;
                }
                var isHelper = MaterialSlots.IsEditorHelper(rr);
                var isHull = rr.GetComponent<OutlineHull>() != null;
                if (!isHelper && !isHull)
                {
                    continue;
                }
                rr.gameObject.SetActive(false);
                hidden.Add(rr.gameObject);
            }
        }
        return hidden;
    }

    /// <summary>
    /// Reactivates what HideEditorChrome returned; entries destroyed since then compare equal to
    /// null under Unity's overloaded equality and are skipped.
    /// </summary>
    private static void RestoreEditorChrome(System.Collections.Generic.List<UnityEngine.GameObject> hidden)
    {
        if (hidden == null)
        {
            return;
        }
        for (var i = 0; i < hidden.Count; i++)
        {
            if (hidden[i] != null)
            {
                hidden[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns a finished export only when the scene has exactly one model, no prefabs, and that
    /// model is not hidden, is not a primitive, and is backed by a library asset whose stored bytes
    /// have the glb extension. Otherwise it returns null and the caller falls back to a full
    /// re-export. The asset's bytes are kept as they are, with only the document chunk added.
    /// </summary>
    private static GlbExportResult TryPassthrough(SceneDocument doc, ExportOptimizationSettings opt)
    {
        if (doc == null || doc.Models.Count != 1 || doc.Prefabs.Count > 0)
        {
            return null;
        }
        var entry = doc.Models[0];
        if (entry == null || entry.Root == null || entry.Hidden || entry.PrimitiveType != null)
        {
            return null;
        }
        var asset = !string.IsNullOrEmpty(entry.AssetId) ? doc.Library.FindById(entry.AssetId) : null;
        if (asset == null || asset.Bytes == null || asset.SourceExt != "glb")
        {
            return null;
        }
        // An asset already carries its own document (annotations/lights from a prior
        // save) — passthrough would stack a second chunk and shadow the fresh one.
        if (SceneContainer.IsProject(asset.Bytes))
        {
            return null;
        }
        var dto = SceneSerializer.BuildDto(doc);
        var exportSceneLights = new System.Collections.Generic.List<UnityEngine.GameObject>();
        // Only lights that are not hidden and are active in the hierarchy are serialized; no group
        // id is attached on this path.
        for (var l = 0; l < doc.Lights.Count; l++)
        {
            if (doc.Lights[l].Root != null && !doc.Lights[l].Hidden && doc.Lights[l].Root.activeInHierarchy)
            {
                exportSceneLights.Add(doc.Lights[l].Root);
            }
        }
        dto.lights = SceneSerializer.LightsToDtos(exportSceneLights);

        var passSettings = EditorServices.Get<SceneSettings>();
        dto.camera = SceneSerializer.CameraToDto(passSettings);
        dto.environment = SceneSerializer.EnvToDto(passSettings);
        var passSun = EditorServices.Get<ModelEnvironmentController>();
        SceneSerializer.SunToDto(dto.environment, passSun);
        var dtoJson = SceneSerializer.SerializeDto(dto);
        var outBytes = GlbChunkUtil.Append(asset.Bytes, DocChunkType, System.Text.Encoding.UTF8.GetBytes(dtoJson));

        byte[] passPreview = null;
        // The preview here is taken of the single model root only.
        if (opt.embedPreview)
        {
            var snapRoots = new System.Collections.Generic.List<UnityEngine.GameObject>();
            snapRoots.Add(entry.Root);
            passPreview = ThumbnailCapture.CaptureJpg(snapRoots, opt.previewSize, opt.previewQuality);
        }
        // Pack runs last so the container wraps the GLB that already carries the document chunk;
        // with no lock and no preview the plain GLB is returned.
        if (opt.lockExport || passPreview != null)
        {
            outBytes = SceneContainer.Pack(outBytes, opt.lockExport, passPreview);
        }
        return new GlbExportResult
        {
            Bytes = outBytes,
            Log = "passthrough export (original GLB kept — animations preserved)"
        };
    }

    public static async System.Threading.Tasks.Task<GlbExportResult> ExportAsync(
        SceneDocument doc,
        ExportOptimizationSettings opt = null,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // A null settings object falls back to defaults, so the option reads below never see null.
        opt ??= new ExportOptimizationSettings();
        // Project mode returns before passthrough or any scene change; its preview covers
        // non-hidden model roots whether or not they are active in the hierarchy.
        if (opt.exportMode == GlbExportMode.Project)
        {
            byte[] projPreview = null;
            if (opt.embedPreview && doc != null)
            {
                var snapRoots = new System.Collections.Generic.List<UnityEngine.GameObject>();
                for (var i = 0; i < doc.Models.Count; i++)
                {
                    if (doc.Models[i] != null && doc.Models[i].Root != null && !doc.Models[i].Hidden)
                    {
                        snapRoots.Add(doc.Models[i].Root);
                    }
                }
                projPreview = ThumbnailCapture.CaptureJpg(snapRoots, opt.previewSize, opt.previewQuality);
            }
            return new GlbExportResult { Bytes = ProjectSceneExporter.Export(doc, opt, projPreview), Log = "project-mode export" };
        }
        // Passthrough is tried before any scene change, so a null result leaves nothing to undo.
        var passResult = TryPassthrough(doc, opt);
        if (passResult != null)
        {
            return passResult;
        }
        // Chrome stays hidden through both the GLB write and the preview capture below. It is
        // restored on each exit path: the exception handler, the empty-result return and the
        // normal end.
        var chromeHidden = HideEditorChrome(doc);
        var exportRoots = new System.Collections.Generic.List<UnityEngine.GameObject>();
        if (doc != null)
        {
            for (var i = 0; i < doc.Models.Count; i++)
            {
                var entry = doc.Models[i];
                if (entry == null || entry.Root == null || entry.Hidden || !entry.Root.activeInHierarchy)
                {
                    continue;
                }
                // Overrides are applied to each exported model so the written GLB reflects them;
                // prefab roots below are added without this step.
                OverrideApplier.ApplyAll(entry);
                exportRoots.Add(entry.Root);
            }
            // Prefab instances nest under Models too — ship every active one's root.
            for (var i = 0; i < doc.Prefabs.Count; i++)
            {
                var prefab = doc.Prefabs[i];
                if (prefab == null || prefab.Root == null || prefab.Hidden || !prefab.Root.activeInHierarchy)
                {
                    continue;
                }
                exportRoots.Add(prefab.Root);
            }
        }

        // Members nested inside a group folder are re-parented straight under the mount
        // while the GLB writes, then restored (world transforms are kept).
        var detachMount = EditorServices.Get<ModelSceneController>() != null
            ? EditorServices.Get<ModelSceneController>().ModelRoot
            : null;
        // Each tuple records the transform, its group-folder parent and its sibling index, so the
        // finally block can put it back in the same place and order. A root is lifted only when
        // its direct parent is a group folder known to the document and is not the mount. If no
        // ModelSceneController is registered, the mount is null and SetParent moves the root to
        // the scene top level.
        var flattened = new System.Collections.Generic.List<(UnityEngine.Transform, UnityEngine.Transform, int)>();
        for (var i = 0; i < exportRoots.Count; i++)
        {
            var t = exportRoots[i].transform;
            if (t.parent != null && t.parent != detachMount
                && doc != null && doc.FindObject(t.parent.gameObject) is GroupObject)
            {
                flattened.Add((t, t.parent, t.GetSiblingIndex()));
                t.SetParent(detachMount, true);
            }
        }
        // A baked skybox exports as a temporary unlit carrier node holding the skybox texture.
        UnityEngine.GameObject skyCarrier = null;
        var exportSettings = EditorServices.Get<SceneSettings>();
        // The carrier is added only when a skybox texture is set; SceneGlbImporter matches
        // "SkyboxCarrier" in node names to rebuild the skybox and then destroys the node.
        if (exportSettings != null && exportSettings.SkyboxSource != null)
        {
            skyCarrier = UnityEngine.GameObject.CreatePrimitive(UnityEngine.PrimitiveType.Quad);
            skyCarrier.name = "EXT_SkyboxCarrier";
            var carrierCol = skyCarrier.GetComponent<UnityEngine.Collider>();
            if (carrierCol != null)
            {
                // DestroyImmediate rather than Destroy, so the collider is already gone when the
                // export runs later in this same call.
                UnityEngine.Object.DestroyImmediate(carrierCol);
            }
            // Scaled to a thousandth of a unit and placed at the origin so the carrier takes up
            // almost no space in the exported scene.
            skyCarrier.transform.localScale = UnityEngine.Vector3.one * 0.001f;
            skyCarrier.transform.position = UnityEngine.Vector3.zero;
            // Falls back to the built-in Unlit/Texture shader when the URP unlit shader is not
            // found; the texture is set both as mainTexture and, if the property exists, as
            // _BaseMap, which the URP shader reads.
            var unlitShader = UnityEngine.Shader.Find("Universal Render Pipeline/Unlit");
            if (unlitShader == null)
            {
                unlitShader = UnityEngine.Shader.Find("Unlit/Texture");
            }
            var carrierMat = new UnityEngine.Material(unlitShader)
            {
                mainTexture = exportSettings.SkyboxSource
            };
            if (carrierMat.HasProperty("_BaseMap"))
            {
                carrierMat.SetTexture("_BaseMap", exportSettings.SkyboxSource);
            }
            skyCarrier.GetComponent<UnityEngine.MeshRenderer>().sharedMaterial = carrierMat;
            exportRoots.Add(skyCarrier);
        }
        // Downscale oversized maps into readable working copies; restored after export,
        // so the project material keeps its full-resolution link for future saves.
        var downscale = TextureDownscaler.Apply(exportRoots, opt.maxTextureSize);
        GlbExportResult exportResult;
        try
        {
            exportResult = await GlbExporter.ExportAsync(
                exportRoots.ToArray(),
                opt.useDraco,
                opt.jpgQuality,
                opt.meshesOnly,
                cancellationToken);
        }
        catch
        {
            // On failure, chrome is restored here because the code after the try block never runs;
            // the exception is then rethrown unchanged.
            RestoreEditorChrome(chromeHidden);
            throw;
        }
        finally
        {
            // Runs after both success and failure. It restores textures, destroys the carrier, and
            // reparents lifted roots with world transforms kept and at their original sibling
            // index.
            downscale.Restore();
            if (skyCarrier != null)
            {
                UnityEngine.Object.DestroyImmediate(skyCarrier);
            }
            for (var i = 0; i < flattened.Count; i++)
            {
                if (flattened[i].Item1 != null)
                {
                    flattened[i].Item1.SetParent(flattened[i].Item2, true);
                    flattened[i].Item1.SetSiblingIndex(flattened[i].Item3);
                }
            }
        }
        // An empty or failed write gets no document chunk and no container; chrome is still
        // restored before returning.
        if (exportResult == null || exportResult.Bytes == null || exportResult.Bytes.Length == 0)
        {
            RestoreEditorChrome(chromeHidden);
            return exportResult;
        }

        // Sidecar: editor-only authoring data (names, prims, overrides) travels
        // as a GLB chunk so the editor round-trips losslessly through its own save format.
        var dto = SceneSerializer.BuildDto(doc);
        // Gather visible light roots (hidden ones skip, matching how hidden models
        // drop from the GLB).
        var exportLightRoots = new System.Collections.Generic.List<UnityEngine.GameObject>();
        // Kept parallel to exportLightRoots, so DTO i produced from the roots is paired with
        // master i to look up its group. The loop is bounded by both counts. When doc is null both
        // lists stay empty, so ParentGroupOf is never reached on a null document.
        var exportLightMasters = new System.Collections.Generic.List<LightObject>();
        if (doc != null)
        {
            for (var i = 0; i < doc.Lights.Count; i++)
            {
                var light = doc.Lights[i];
                if (light.Root != null && !light.Hidden && light.Root.activeInHierarchy)
                {
                    exportLightRoots.Add(light.Root);
                    exportLightMasters.Add(light);
                }
            }
        }
        dto.lights = SceneSerializer.LightsToDtos(exportLightRoots);
        // Light → nearest group folder.
        for (var i = 0; i < dto.lights.Count && i < exportLightMasters.Count; i++)
        {
            var lightGroup = doc.ParentGroupOf(exportLightMasters[i]);
            dto.lights[i].groupId = lightGroup != null ? lightGroup.Id : null;
        }
        var settings = EditorServices.Get<SceneSettings>();
        dto.camera = SceneSerializer.CameraToDto(settings);
        dto.environment = SceneSerializer.EnvToDto(settings);
        var sun = EditorServices.Get<ModelEnvironmentController>();
        SceneSerializer.SunToDto(dto.environment, sun);
        var json = SceneSerializer.SerializeDto(dto);
        // The JSON is encoded as UTF-8 and added to the exported GLB bytes as a chunk of
        // DocChunkType.
        var appended = GlbChunkUtil.Append(exportResult.Bytes, DocChunkType, System.Text.Encoding.UTF8.GetBytes(json));
        exportResult.Bytes = appended;
        byte[] previewJpg = null;
        if (opt.embedPreview)
        {
            var previewRoots = new System.Collections.Generic.List<UnityEngine.GameObject>();
            if (doc != null)
            {
                for (var i = 0; i < doc.Models.Count; i++)
                {
                    if (doc.Models[i] != null && doc.Models[i].Root != null && !doc.Models[i].Hidden)
                    {
                        previewRoots.Add(doc.Models[i].Root);
                    }
                }
            }
            // Capture runs while chrome is still hidden. It also runs after the finally block, so
            // the carrier is gone and textures are back at full size.
            previewJpg = ThumbnailCapture.CaptureJpg(previewRoots, opt.previewSize, opt.previewQuality);
        }

        RestoreEditorChrome(chromeHidden);
        // Same packing rule as passthrough: the container wraps the GLB only after the document
        // chunk is in place.
        if (opt.lockExport || previewJpg != null)
        {
            exportResult.Bytes = SceneContainer.Pack(exportResult.Bytes, opt.lockExport, previewJpg);
        }
        return exportResult;
    }
}
