using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

// Scene-content concern: spawns primitives and lights at a world position,
// restores saved primitives and lights, and attaches/detaches outliner
// objects for undo.
public class SceneObjectController : MonoBehaviour
{
    [SerializeField] RuntimeModelIo _editor;
    [SerializeField] Camera _camera;          // viewer camera — add-position anchor
    [SerializeField] Transform _parent;       // parent for fallback layout
    [SerializeField] Material _primitiveMaterial;

    // Helper glyphs per light kind (same as the popover).
    [Header("Light helper icons — same glyphs as the add-light popover")]
    [SerializeField] Sprite _directionalIcon, _pointIcon, _spotIcon;

    /// <summary>
    /// Point is the fallback icon for every type other than Directional and Spot.
    /// </summary>
    Sprite IconFor(LightType t)
    {
        if (t == LightType.Directional) return _directionalIcon;
        if (t == LightType.Spot) return _spotIcon;
        return _pointIcon;
    }

    // (Re)build a light's viewport helper visuals (bulb icon + direction
    // connector) from its current type. Also refreshes the auto-name so the
    // outliner label tracks a Directional→Point change (only while still
    // auto-named; never renames a user rename).
    public void RefreshLightVisuals(GameObject lightGo)
    {
        if (lightGo == null) return;
        var lc = lightGo.GetComponent<Light>();
        if (lc == null) return;
        HelperIcon.Attach(lightGo.transform, new Color(1f, 0.9f, 0.4f, 1f), IconFor(lc.type));
        LightDirectionGizmo.Attach(lightGo);
        var obj = Doc != null ? Doc.FindObject(lightGo) as LightObject : null;
        // A registered light goes by its tracked flag. An unregistered one falls back to the name
        // pattern, so a GameObject named "Light (Point)" counts as auto-named.
        bool autoLabel = obj != null ? obj.IsAutoNamed : IsAutoLightName(lightGo.name);
        string wantName = "Light (" + lc.type + ")";
        if (lightGo.name != wantName && autoLabel)
        {
            // Rename through the document so its record and the GameObject name change together.
            // The flag is set again afterwards so the light keeps following later type changes.
            if (obj != null) Doc.Rename(obj, wantName); else lightGo.name = wantName;
            if (obj != null) obj.IsAutoNamed = true;
        }
    }

    static bool IsAutoLightName(string n)
    {
        // Matches any "Light (...)" label, e.g. "Light (Spot)". A null or empty name never counts
        // as auto-named.
        return !string.IsNullOrEmpty(n) && n.StartsWith("Light (") && n.EndsWith(")");
    }

    RuntimeModelIo Editor
    {
        get
        {
            // Falls back to the service registry when the field isn't wired. A null result is
            // looked up again on the next access.
            if (_editor == null)
                _editor = EditorServices.Get<RuntimeModelIo>();
            return _editor;
        }
    }

    SceneDocument Doc { get { return Editor != null ? Editor.Document : null; } }

    public void AddDirectionalLight() { AddLight(LightType.Directional); }
    public void AddPointLight() { AddLight(LightType.Point); }
    public void AddSpotLight() { AddLight(LightType.Spot); }

    GameObject CreateLight(LightType type, Vector3 pos, Quaternion rot)
    {
        // Uses the same "Light (Type)" form that IsAutoLightName and RefreshLightVisuals expect,
        // e.g. "Light (Directional)".
        var go = new GameObject("Light (" + type + ")");
        // Parented with worldPositionStays false. The pose is set later in world space, so the
        // parent's transform doesn't offset it.
        go.transform.SetParent(_parent != null ? _parent : transform, false);
        var lc = go.AddComponent<Light>();
        lc.type = type;
        lc.intensity = 1f;
        lc.color = Color.white;
        lc.range = 10f;
        lc.spotAngle = 45f;
        lc.shadows = LightShadows.None;
        // Identify editor lights by component, not name.
        go.AddComponent<SceneLight>();
        // Clickable in the viewport + a selection outline (the gizmo
        // icon alone can't be hit). Small box so it doesn't eat clicks.
        var col = go.AddComponent<BoxCollider>();
        // A 0.6-unit cube around the light's origin.
        col.size = Vector3.one * 0.6f;
        // Bulb icon + direction connector (viewport-only helpers).
        HelperIcon.Attach(go.transform, new Color(1f, 0.9f, 0.4f, 1f), IconFor(type));
        go.transform.SetPositionAndRotation(pos, rot);
        LightDirectionGizmo.Attach(go);
        return go;
    }

    Vector3 DefaultSpawnPos()
    {
        var cam = _camera != null ? _camera : Camera.main;
        // 5 units along the camera's forward from its position. Falls back to the world origin
        // when neither camera exists.
        return cam != null ? cam.transform.position + cam.transform.forward * 5f : Vector3.zero;
    }

    void AddLight(LightType type)
    {
        AddLightAt(type, DefaultSpawnPos());
    }

    // One spawn path: a light at an explicit world position (the menu's
    // "Add light at cursor" resolves the pointer ray first); undoable and
    // selected after the add.
    public void AddLightAt(LightType type, Vector3 pos)
    {
        // Directional lights start pitched 50° down and yawed -30°. Point and spot lights start
        // unrotated, since their position matters more.
        var rot = type == LightType.Directional ? Quaternion.Euler(50f, -30f, 0f) : Quaternion.identity;
        var go = CreateLight(type, pos, rot);
        // Without a document the light is still created and selected but gets no undo record.
        var lobj = Doc != null ? Doc.AddLight(go) : null;
        if (Editor != null)
        {
            if (lobj != null) Editor.Undo.Record(new AddSceneObjectCommand(this, lobj, true));
            Editor.Selection.Select(go);
            Editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.status.added", "Added {0}.", go.name));
        }
    }

    public void AddPlane() { AddPrimitive(PrimitiveType.Plane); }
    public void AddBox() { AddPrimitive(PrimitiveType.Cube); }
    public void AddSphere() { AddPrimitive(PrimitiveType.Sphere); }
    public void AddCylinder() { AddPrimitive(PrimitiveType.Cylinder); }
    public void AddQuad() { AddPrimitive(PrimitiveType.Quad); }

    // The shared primitive spawn: material applied, collider stripped.
    GameObject CreatePrimitiveGO(PrimitiveType type)
    {
        var go = GameObject.CreatePrimitive(type);
        go.name = type.ToString();
        var c = go.GetComponent<Collider>();
        // Destroy is deferred, so the collider still exists until the end of the current frame.
        if (c != null) Destroy(c);
        var rend = go.GetComponent<Renderer>();
        if (rend != null && _primitiveMaterial != null)
            rend.sharedMaterial = _primitiveMaterial;
        return go;
    }

    void AddPrimitive(PrimitiveType type)
    {
        // A fresh primitive no longer snaps to the world origin: it is
        // placed in front of the viewer camera, parented under the model root
        // instead of the controller's fallback parent.
        AddPrimitiveAt(type, DefaultSpawnPos());
    }

    // Explicit-position variant (menu's "Add at cursor" / tests).
    public void AddPrimitiveAt(PrimitiveType type, Vector3 pos)
    {
        var ms = EditorServices.Get<ModelSceneController>();
        var go = CreatePrimitiveGO(type);
        // Keeps the world pose while reparenting. The explicit position on the next line then
        // places the object in world space.
        go.transform.SetParent(ms != null ? ms.ModelRoot
            : (_parent != null ? _parent : transform), true);
        go.transform.position = pos;
        var rend = go.GetComponent<Renderer>();
        bool valid = rend != null;
        // Without a renderer the entry is flagged invalid and gets a 1-unit box at the spawn point
        // as its bounds.
        var bounds = rend != null
            ? rend.bounds
            : new Bounds(go.transform.position, Vector3.one);
        if (ms != null) ms.AddRuntimeModelPlaced(go, valid, bounds);
        var entry = Doc != null ? Doc.Add(type.ToString(), go, valid, bounds) : null;
        if (entry != null)
        {
            entry.PrimitiveType = type;
            // A primitive has no source file; tag so load/filter can
            // identify it; type is restored from the tag.
            entry.SourceFileName = "primitive:" + type;
        }
        // Undo removes the added primitive (one undoable action per model).
        if (Editor != null && entry != null)
        {
            Editor.Undo.Record(new AddRemoveCommand(Editor, go, entry, valid, bounds, true));
            Editor.Selection.Select(go);
            Editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.status.added", "Added {0}.", type));
        }
    }

    // Restore one primitive from saved data (position/rotation/scale/
    // materials), without the camera-framed placement of a fresh add.
    public GameObject SpawnPrimitiveFromData(PrimitiveType type, Vector3 pos,
        Quaternion rot, Vector3 scale, List<MaterialOverride> overrides, string name = null)
    {
        var ms = EditorServices.Get<ModelSceneController>();
        var go = CreatePrimitiveGO(type);
        go.transform.SetParent(ms != null ? ms.ModelRoot
            : (_parent != null ? _parent : transform), true);
        go.transform.SetPositionAndRotation(pos, rot);
        go.transform.localScale = scale;
        var rend = go.GetComponent<Renderer>();
        bool valid = rend != null;
        // Read after the scale is set, so the bounds reflect the restored size.
        var bounds = rend != null ? rend.bounds : new Bounds(pos, Vector3.one);
        if (ms != null) ms.AddRuntimeModelPlaced(go, valid, bounds);
        // Keep the original file name on a reload/restore.
        var displayName = string.IsNullOrEmpty(name) ? type.ToString() : name;
        var entry = Doc != null ? Doc.Add(displayName, go, valid, bounds) : null;
        if (entry != null)
        {
            // The custom name is applied only when a document entry exists.
            if (!string.IsNullOrEmpty(name)) go.name = name;
            entry.PrimitiveType = type;
            // Tag so a later Save & Close filters it back out.
            entry.SourceFileName = "primitive:" + type;
            // The saved overrides are appended to the entry's list and applied only when there is
            // at least one.
            if (overrides != null && overrides.Count > 0)
            {
                entry.Overrides.AddRange(overrides);
                OverrideApplier.ApplyAll(entry);
            }
        }
        return go;
    }

    // Rebuild one authored light from its save dto. Returns the created
    // GameObject or null.
    public GameObject SpawnLightFromDto(SceneSerializer.LightDto d, Dictionary<string, GroupObject> groupMap = null)
    {
        if (d == null) return null;
        var go = CreateLight((LightType)d.kind,
            new Vector3(d.px, d.py, d.pz), Quaternion.Euler(d.rx, d.ry, d.rz));
        var lc = go.GetComponent<Light>();
        lc.color = new Color(d.cr, d.cg, d.cb);
        lc.intensity = d.intensity;
        lc.range = d.range;
        lc.spotAngle = d.spotAngle;
        lc.shadows = d.shadows ? LightShadows.Soft : LightShadows.None;
        LightDirectionGizmo.Attach(go);
        var lobj = Doc != null ? Doc.AddLight(go) : null;
        if (lobj != null && !string.IsNullOrEmpty(d.name))
        {
            // A saved name is a deliberate one — keep it verbatim.
            lobj.DisplayName = d.name;   // keep _objects names in sync
            go.name = d.name;
            // Clearing the flag stops RefreshLightVisuals from ever replacing this name on a type
            // change.
            lobj.IsAutoNamed = false;
        }
        // Regrouping needs the map, a registered object and a saved group id. Otherwise the light
        // stays where CreateLight parented it.
        if (lobj != null && groupMap != null && !string.IsNullOrEmpty(d.groupId))
            SceneSerializer.ReparentIntoGroup(groupMap, lobj, d.groupId);
        // Hidden only after registration, since it goes through the document object.
        if (d.hidden && lobj != null) lobj.SetHidden(true);
        return go;
    }

    // Dirty new scene. No confirm here: RuntimeModelIo's Clear Scene confirmation
    // owns that (decision is made before the wipe).
    public void ClearAll()
    {
        var doc = Doc;
        if (doc == null) return;
        // Loops over a snapshot so that removing from the document doesn't disturb the loop. Only
        // lights are cleared here.
        var lCopy = new List<LightObject>(doc.Lights);
        for (int i = 0; i < lCopy.Count; i++)
        {
            var l = lCopy[i];
            if (l.Root != null) Destroy(l.Root);
            doc.RemoveObject(l);
        }
    }

    // Undo support: re-activate and re-register an outliner object.
    public void ReAttach(SceneObject obj)
    {
        if (obj == null || obj.Root == null) return;
        // Restores the object's own hidden state instead of forcing it active.
        obj.Root.SetActive(!obj.Hidden);
        if (Doc != null)
            Doc.AddObject(obj);
    }

    // Reverses ReAttach's registration but keeps the GameObject alive
    // (deactivated) so a later Redo can re-attach it.
    public void SoftDetach(SceneObject obj)
    {
        if (obj == null || obj.Root == null) return;
        // Deselected before deactivation so the selection never holds a detached object.
        if (Editor != null) Editor.Selection.Remove(obj.Root);
        obj.Root.SetActive(false);
        if (Doc != null)
            Doc.RemoveObject(obj);
    }

    // Final disposal when the deleted object stays deleted: destroy the
    // deactivated GameObject.
    public void DiscardDetached(SceneObject obj)
    {
        // Doesn't touch the document. SoftDetach has already unregistered the object.
        if (obj != null && obj.Root != null)
            Destroy(obj.Root);
    }
}
