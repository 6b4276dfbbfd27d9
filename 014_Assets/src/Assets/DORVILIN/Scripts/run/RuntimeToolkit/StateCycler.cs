/*
 * Steps this object through a list of stored states, with GoTo as the single place a state is
 * applied. GoTo writes the state's materials at once and starts its clip. It then either snaps the
 * local transform or records the current pose and resets the tween, which Update advances each
 * frame. Material writes take one of two paths. Outside play mode they land on owned copies
 * registered on the object's ModelEntry; in play mode they go to the renderer's own instances. The
 * base maps the slots first carried are captured on the first ApplyMaterials, so a state can
 * restore them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cycles an object through stored states. Each state can carry a local transform,
/// per-slot material colors and maps, and an animation clip to play. Advance steps
/// through states (optionally ping-pong) and eases the local transform to the state's
/// values over Duration (0 = jump).
/// </summary>
public class StateCycler : MonoBehaviour
{
    /// <summary>
    /// The HasTransform and HasMaterials flags decide which parts GoTo applies; a state with
    /// neither only plays its clip.
    /// </summary>
    [Serializable]
    public class State
    {
        public string Name = "";
        public bool HasTransform;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Scale = Vector3.one;

        /// <summary>
        /// CaptureMaterials sets this true even when it records no slots.
        /// </summary>
        public bool HasMaterials;
        public List<SlotState> Slots = new List<SlotState>();

        /// <summary>Name of a clip on the animation controller to play when entering this state.</summary>
        public string Clip = "";
    }

    [Serializable]
    public class SlotState
    {
        /// <summary>
        /// Index into the list MaterialSlots.Collect returns for this object; out-of-range values
        /// are skipped when applying.
        /// </summary>
        public int Slot;
        public bool HasColor;
        public Color Color = Color.white;
        /// <summary>
        /// With HasMap set, an empty MapId restores the captured original map; without it, a
        /// non-empty MapId is still applied if the library finds the texture.
        /// </summary>
        public bool HasMap;
        /// <summary>Library texture id; "" = the slot's original map.</summary>
        public string MapId = "";
    }

    public List<State> States = new List<State>();
    public int Index;
    public bool PingPong;
    public float Duration = 0.5f;
    /// <summary>
    /// Any value other than 1 or 2 uses smooth easing.
    /// </summary>
    public int Easing;            // 0 smooth, 1 linear, 2 ease-out

    private Vector3 _fromPos;
    private Quaternion _fromRot;
    private Vector3 _fromScale;
    private int _dir = 1;
    /// <summary>
    /// Tween progress from 0 to 1; GoTo sets 0 to start a tween and Update advances it.
    /// </summary>
    private float _t = 1f;        // >= 1: idle, no transform ticking

    /// <summary>Base maps each slot carried originally, captured lazily.</summary>
    [NonSerialized]
    private Texture[] _originalMaps;

    public bool IsMoving => _t < 1f;

    /// <summary>
    /// A newly added or reset component starts disabled, so Update does not run until something
    /// enables it.
    /// </summary>
    private void Reset() => enabled = false;

    /// <summary>
    /// Ping-pong with 3 states visits 0,1,2,1,0,1. Otherwise Index 2 of 3 wraps to (2+1)%3 = 0.
    /// With a single state, ping-pong falls to the wrapping branch and stays on 0.
    /// </summary>
    public void Advance(ModelAnimationController anim)
    {
        if (States.Count == 0)
            return;
        if (PingPong && States.Count > 1)
        {
            // Direction flips only at the ends, so a middle index keeps the previous direction.
            if (Index <= 0)
                _dir = 1;
            else if (Index >= States.Count - 1)
                _dir = -1;
            GoTo(Index + _dir, anim);
        }
        else
            GoTo((Index + 1) % States.Count, anim);
    }

    /// <summary>Apply a state regardless of PingPong.</summary>
    public void GoTo(int index, ModelAnimationController anim)
    {
        if (States.Count == 0)
            return;
        // An out-of-range request lands on the nearest end, e.g. GoTo(5) with 3 states applies
        // state 2.
        Index = Mathf.Clamp(index, 0, States.Count - 1);
        State s = States[Index];
        if (s.HasMaterials)
            ApplyMaterials(s);
        if (!string.IsNullOrEmpty(s.Clip))
            PlayClip(anim, s.Clip);
        // Setting _t to 1 stops any running tween and leaves the object where it is.
        if (!s.HasTransform)
        {
            _t = 1f;
            return;
        }
        // Outside play mode the pose is written immediately rather than eased over frames.
        if (Duration <= 0f || !Application.isPlaying)
        {
            transform.localPosition = s.Position;
            transform.localRotation = s.Rotation;
            transform.localScale = s.Scale;
            _t = 1f;
            return;
        }
        // The start pose is the current transform, so interrupting a tween starts the new one from
        // the mid-way pose.
        _fromPos = transform.localPosition;
        _fromRot = transform.localRotation;
        _fromScale = transform.localScale;
        _t = 0f;
    }

    private void Update()
    {
        if (_t >= 1f || States.Count == 0)
            return;
        // Index is clamped again because States may change while a tween runs.
        State s = States[Mathf.Clamp(Index, 0, States.Count - 1)];
        if (!s.HasTransform)
        {
            _t = 1f;          // a material/clip-only state must not inherit an in-flight tween
            return;
        }
        // With Duration 0.5 and deltaTime 0.1, _t grows by 0.2 per frame and arrives in five
        // frames. Min caps it at 1, so the last frame lands exactly on the target.
        _t = Duration > 0f ? Mathf.Min(1f, _t + Time.deltaTime / Duration) : 1f;
        float k = Ease(_t);
        transform.localPosition = Vector3.LerpUnclamped(_fromPos, s.Position, k);
        transform.localRotation = Quaternion.SlerpUnclamped(_fromRot, s.Rotation, k);
        transform.localScale = Vector3.LerpUnclamped(_fromScale, s.Scale, k);
    }

    private float Ease(float t)
    {
        switch (Easing)
        {
            case 1:
                return t;
            case 2:
                // Cubic ease-out: t = 0.5 gives u = 0.5 and 1 − 0.125 = 0.875.
                float u = 1f - t;
                return 1f - (u * u * u);
            default:
                return Mathf.SmoothStep(0f, 1f, t);
        }
    }

    public void ApplyMaterials(State s)
    {
        if (s == null || !s.HasMaterials)
            return;
        List<MaterialSlots.Slot> slots = MaterialSlots.Collect(gameObject);
        ProjectLibrary lib = ProjectLibrary.Active;
        // A null entry selects the runtime path below.
        ModelEntry entry = PlayModeController.Active ? null : EditorEntry();
        // Originals are read from the shared materials before any write in the loop.
        EnsureOriginals(slots);
        for (int i = 0; i < s.Slots.Count; i++)
        {
            SlotState ss = s.Slots[i];
            if (ss == null || ss.Slot < 0 || ss.Slot >= slots.Count)
                continue;
            Renderer rend = slots[ss.Slot].Renderer;
            int sub = slots[ss.Slot].Index;
            if (rend == null)
                continue;
            Material m;
            if (entry != null)
                m = OwnedMaterial(entry, rend, sub);       // editor: writes land on an owned copy
            else
            {
                // Renderer.materials returns per-renderer instances, so these edits do not reach
                // the shared material.
                Material[] mats = rend.materials;          // runtime: the renderer's own instances
                m = sub >= 0 && sub < mats.Length ? mats[sub] : null;
            }
            if (m == null)
                continue;
            if (ss.HasColor)
                SetColorAll(m, ss.Color, "_BaseColor", "_Color", "baseColorFactor");
            if (ss.HasMap)
            {
                Texture t = null;
                // If MapId is set but no library is active, the original map is restored instead.
                // A library lookup that returns null clears the map.
                if (!string.IsNullOrEmpty(ss.MapId) && lib != null)
                    t = lib.GetTexture(ss.MapId);
                else if (_originalMaps != null && ss.Slot < _originalMaps.Length)
                    t = _originalMaps[ss.Slot];
                SetTextureAll(m, t, "_BaseMap", "_MainTex", "baseColorTexture");
            }
            else if (!string.IsNullOrEmpty(ss.MapId) && lib != null)
            {
                // Without HasMap, only a texture the library finds is written; a failed lookup
                // leaves the map untouched.
                Texture2D t = lib.GetTexture(ss.MapId);
                if (t != null)
                    SetTextureAll(m, t, "_BaseMap", "_MainTex", "baseColorTexture");
            }
        }
    }

    /// <summary>Build a state's slots from the model's current material values.</summary>
    public void CaptureMaterials(State s, ModelEntry entry)
    {
        if (s == null)
            return;
        // Clearing first makes a capture replace the state's slots rather than merge into them.
        s.Slots.Clear();
        List<MaterialSlots.Slot> slots = MaterialSlots.Collect(gameObject);
        for (int i = 0; i < slots.Count; i++)
        {
            Renderer rend = slots[i].Renderer;
            int sub = slots[i].Index;
            Material[] mats = rend != null ? rend.sharedMaterials : null;
            Material m = mats != null && sub >= 0 && sub < mats.Length ? mats[sub] : null;
            SlotState ss = new SlotState { Slot = i };
            if (m != null && TryReadBaseColor(m, out Color c))
            {
                ss.HasColor = true;
                ss.Color = c;
            }
            // The map id comes from the entry's override for this slot, so with a null entry no
            // maps are captured.
            MaterialOverride o = entry != null ? entry.FindOverride(i) : null;
            if (o != null && !string.IsNullOrEmpty(o.BaseMapId))
            {
                ss.HasMap = true;
                ss.MapId = o.BaseMapId;
            }
            // Slots with neither color nor map are left out, but each kept entry retains its
            // original index i.
            if (ss.HasColor || ss.HasMap)
                s.Slots.Add(ss);
        }
        s.HasMaterials = true;
    }

    /// <summary>Read a material's base color across the HDRP/URP/Built-in/GLTF property names.</summary>
    public static bool TryReadBaseColor(Material m, out Color color)
    {
        // The first property found wins, in the order _BaseColor, _Color, baseColorFactor.
        if (m.HasProperty("_BaseColor"))
        {
            color = m.GetColor("_BaseColor");
            return true;
        }
        if (m.HasProperty("_Color"))
        {
            color = m.GetColor("_Color");
            return true;
        }
        if (m.HasProperty("baseColorFactor"))
        {
            color = m.GetColor("baseColorFactor");
            return true;
        }
        color = Color.white;
        return false;
    }

    private ModelEntry EditorEntry()
    {
        RuntimeModelIo io = EditorServices.Get<RuntimeModelIo>();
        // The result is null when there is no document or the found object is not a ModelEntry.
        return io != null && io.Document != null ? io.Document.FindObject(gameObject) as ModelEntry : null;
    }

    /// <summary>The renderer's sub-material as an owned copy: the first write swaps the shared
    /// material for a copy and records a pristine clone of the original alongside it.</summary>
    private static Material OwnedMaterial(ModelEntry entry, Renderer rend, int sub)
    {
        Material[] mats = rend.sharedMaterials;
        if (sub < 0 || sub >= mats.Length || mats[sub] == null)
            return null;
        Material m = mats[sub];
        // A material already in OwnedMaterials is returned as is, so each sub-material is copied
        // only on the first write.
        if (!entry.OwnedMaterials.Contains(m))
        {
            Material pristine = new Material(m);
            Material copy = new Material(m);
            entry.OwnedMaterials.Add(copy);
            entry.PristineByOwned[copy] = pristine;
            mats[sub] = copy;
            // The modified array must be assigned back for the copy to take effect on the
            // renderer.
            rend.sharedMaterials = mats;
            m = copy;
        }
        return m;
    }

    /// <summary>The base map each slot's material carries — captured once as the original look.</summary>
    private void EnsureOriginals(List<MaterialSlots.Slot> slots)
    {
        // The capture is kept while it covers every slot; if the slot count grew, it is rebuilt
        // from the current materials.
        if (_originalMaps != null && _originalMaps.Length >= slots.Count)
            return;
        _originalMaps = new Texture[slots.Count];
        for (int i = 0; i < slots.Count; i++)
        {
            Renderer rend = slots[i].Renderer;
            int sub = slots[i].Index;
            Material[] mats = rend != null ? rend.sharedMaterials : null;
            Material m = mats != null && sub >= 0 && sub < mats.Length ? mats[sub] : null;
            if (m == null)
                continue;
            // Only the first present property is read, while SetTextureAll writes all of them.
            if (m.HasProperty("_BaseMap"))
                _originalMaps[i] = m.GetTexture("_BaseMap");
            else if (m.HasProperty("_MainTex"))
                _originalMaps[i] = m.GetTexture("_MainTex");
            else if (m.HasProperty("baseColorTexture"))
                _originalMaps[i] = m.GetTexture("baseColorTexture");
        }
    }

    private static void SetColorAll(Material m, Color c, params string[] props)
    {
        for (int i = 0; i < props.Length; i++)
            if (m.HasProperty(props[i]))
                m.SetColor(props[i], c);
    }

    private static void SetTextureAll(Material m, Texture t, params string[] props)
    {
        for (int i = 0; i < props.Length; i++)
            if (m.HasProperty(props[i]))
                m.SetTexture(props[i], t);
    }

    /// <summary>Play a named clip on the controller, targeting this object.</summary>
    private void PlayClip(ModelAnimationController controller, string clipName)
    {
        if (controller == null || string.IsNullOrEmpty(clipName))
            return;
        int clip = FindClip(controller, clipName);
        if (clip < 0)
            return;           // unknown clip keeps the current one
        // The target is set before choosing the clip and starting playback.
        controller.SetTargetRoot(transform);
        controller.SetClipIndex(clip);
        controller.Play();
    }

    private static int FindClip(ModelAnimationController controller, string name)
    {
        if (string.IsNullOrEmpty(name))
            return -1;
        // The first exact, case-sensitive name match wins.
        for (int i = 0; i < controller.ClipCount; i++)
            if (controller.GetClipName(i) == name)
                return i;
        return -1;
    }
}
