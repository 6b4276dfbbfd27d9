// Stand-in for Havok's native graphics (hkg) and the VDB graphics plugin types (hkgVdb*) that
// 018_dist names: flags and key enums, display objects, the geometry control with per-geometry display
// options, id sets, camera info and the plugin made for a render surface. Draws nothing; only what a line of
// 018_dist calls.

namespace hkg.flags
{
    // Window creation flags and buffer bits: 018_dist combines and passes them on without naming a value.
    public enum HKG_WINDOW_CREATE_FLAG : uint { }
    public enum HKG_WINDOW_BUFFERS : uint { }
}

public enum HKG_WINDOW_MSG_STATUS { HKG_WINDOW_MSG_HANDLED = 1 }

/// <summary>A viewport keeps one movement key per direction; 018_dist indexes by the number.</summary>
public enum HKG_KEY_NAVIGATION_DIRECTION { }

/// <summary>Windows virtual-key codes.</summary>
public enum HKG_KEYBOARD_VKEY
{
    HKG_VKEY_BACK = 0x08, HKG_VKEY_TAB = 0x09, HKG_VKEY_RETURN = 0x0D, HKG_VKEY_SHIFT = 0x10, HKG_VKEY_CONTROL = 0x11,
    HKG_VKEY_MENU = 0x12, HKG_VKEY_CAPITAL = 0x14, HKG_VKEY_ESCAPE = 0x1B, HKG_VKEY_SPACE = 0x20, HKG_VKEY_END = 0x23,
    HKG_VKEY_HOME = 0x24, HKG_VKEY_LEFT = 0x25, HKG_VKEY_UP = 0x26, HKG_VKEY_RIGHT = 0x27, HKG_VKEY_DOWN = 0x28,
    HKG_VKEY_INSERT = 0x2D, HKG_VKEY_DELETE = 0x2E,
    HKG_VKEY_0 = 0x30, HKG_VKEY_1, HKG_VKEY_2, HKG_VKEY_3, HKG_VKEY_4, HKG_VKEY_5, HKG_VKEY_6, HKG_VKEY_7, HKG_VKEY_8, HKG_VKEY_9,
    HKG_VKEY_A = 0x41, HKG_VKEY_B, HKG_VKEY_C, HKG_VKEY_D, HKG_VKEY_E, HKG_VKEY_F, HKG_VKEY_G, HKG_VKEY_H, HKG_VKEY_I,
    HKG_VKEY_J, HKG_VKEY_K, HKG_VKEY_L, HKG_VKEY_M, HKG_VKEY_N, HKG_VKEY_O, HKG_VKEY_P, HKG_VKEY_Q, HKG_VKEY_R,
    HKG_VKEY_S, HKG_VKEY_T, HKG_VKEY_U, HKG_VKEY_V, HKG_VKEY_W, HKG_VKEY_X, HKG_VKEY_Y, HKG_VKEY_Z,
    HKG_VKEY_LWIN = 0x5B, HKG_VKEY_RWIN, HKG_VKEY_APPS,
    HKG_VKEY_NUMPAD0 = 0x60, HKG_VKEY_NUMPAD1, HKG_VKEY_NUMPAD2, HKG_VKEY_NUMPAD3, HKG_VKEY_NUMPAD4, HKG_VKEY_NUMPAD5,
    HKG_VKEY_NUMPAD6, HKG_VKEY_NUMPAD7, HKG_VKEY_NUMPAD8, HKG_VKEY_NUMPAD9,
    HKG_VKEY_MULTIPLY, HKG_VKEY_ADD, HKG_VKEY_SEPARATOR, HKG_VKEY_SUBTRACT, HKG_VKEY_DECIMAL, HKG_VKEY_DIVIDE,
    HKG_VKEY_F1 = 0x70, HKG_VKEY_F2, HKG_VKEY_F3, HKG_VKEY_F4, HKG_VKEY_F5, HKG_VKEY_F6, HKG_VKEY_F7, HKG_VKEY_F8,
    HKG_VKEY_F9, HKG_VKEY_F10, HKG_VKEY_F11, HKG_VKEY_F12, HKG_VKEY_F13, HKG_VKEY_F14, HKG_VKEY_F15, HKG_VKEY_F16,
    HKG_VKEY_F17, HKG_VKEY_F18, HKG_VKEY_F19, HKG_VKEY_F20, HKG_VKEY_F21, HKG_VKEY_F22, HKG_VKEY_F23, HKG_VKEY_F24,
    HKG_VKEY_NUMLOCK = 0x90, HKG_VKEY_SCROLL = 0x91
}

public static class hkgVdbProtocol
{
    public enum Enum { CI_PERSP = 1 }
}

public struct hkgVdbCameraInfo
{
    public hkgVdbProtocol.Enum m_type;
}

public struct hkgDisplayWorld { public long m_data; }

/// <summary>A drawn object: its world transform, bounds and geometry size.</summary>
public struct hkgDisplayObject
{
    public hkTransformf m_transform;
    public hkVector4f m_aabbMin;
    public hkVector4f m_aabbMax;
    public uint m_numTriangles;
    public uint m_numVertices;
}

/// <summary>Per-geometry display options: visibility first, then the colours (ARGB) and whether the user colour is used.</summary>
public struct hkgVdbGeometryDisplayOptions
{
    public int m_visibility;
    public uint m_serverColor;
    public uint m_currentColor;
    public uint m_userColor;
    public uint m_randomizedColor;
    public int m_enableUserColor;
}

/// <summary>A set of ids (highlighted, selected, emphasized objects).</summary>
public unsafe struct hkgVdbIdSet
{
    public ulong* m_ids;
    public int m_count;
    public static int count(hkgVdbIdSet* s) => s != null ? s->m_count : 0;

    public static bool contains(hkgVdbIdSet* s, ulong id)
    {
        for (int i = 0; i < s->m_count; i++) if (s->m_ids[i] == id) return true;
        return false;
    }

    /// <summary>Adds an id; false if it was there already.</summary>
    public static bool add(hkgVdbIdSet* s, ulong id)
    {
        if (contains(s, id)) return false;
        ulong* ids = (ulong*)hkMemHeap.alloc((s->m_count + 1) * sizeof(ulong));
        for (int i = 0; i < s->m_count; i++) ids[i] = s->m_ids[i];
        ids[s->m_count++] = id;
        hkMemHeap.free(s->m_ids, 0);
        s->m_ids = ids;
        return true;
    }

    /// <summary>Removes an id; false if it was not there.</summary>
    public static bool remove(hkgVdbIdSet* s, ulong id)
    {
        for (int i = 0; i < s->m_count; i++)
        {
            if (s->m_ids[i] != id) continue;
            s->m_ids[i] = s->m_ids[--s->m_count];
            return true;
        }
        return false;
    }
}

public struct hkgVdbRenderObjectContainer
{
    public int m_count;
}

/// <summary>The geometry control: the render objects; it holds no geometry (no server sends any here).</summary>
public unsafe struct hkgVdbGeometryControl
{
    public hkgVdbRenderObjectContainer m_container;

    public static hkgVdbGeometryDisplayOptions* getDisplayOptions(hkgVdbGeometryControl* c, ulong id) => null;
    public static hkgDisplayObject* getDisplayObject(hkgVdbGeometryControl* c, ulong id) => null;
}

/// <summary>The graphics plugin made for a render surface. 018_dist declares the plugin's types opaque and reads
/// their parts from pointer slots: plugin {widget manager, geometry control, window, local viewport camera info},
/// widget manager {selection widget}, selection widget {highlighted, selected, emphasized id sets},
/// window {timer running, viewport}; a viewport keeps one movement key per direction.</summary>
public static unsafe class hkgVdbPluginParts
{
    public static void* create()
    {
        void** selection = (void**)hkMemHeap.alloc(3 * sizeof(void*));
        for (int i = 0; i < 3; i++) selection[i] = hkMemHeap.New<hkgVdbIdSet>();
        void** manager = (void**)hkMemHeap.alloc(sizeof(void*));
        manager[0] = selection;
        void** window = (void**)hkMemHeap.alloc(2 * sizeof(void*));
        window[1] = hkMemHeap.alloc(8);
        hkgVdbCameraInfo* camera = hkMemHeap.New<hkgVdbCameraInfo>();
        camera->m_type = hkgVdbProtocol.Enum.CI_PERSP;
        void** plugin = (void**)hkMemHeap.alloc(4 * sizeof(void*));
        plugin[0] = manager;
        plugin[1] = hkMemHeap.New<hkgVdbGeometryControl>();
        plugin[2] = window;
        plugin[3] = camera;
        return plugin;
    }
}
