using UnityEngine;

// Stamped on every light the editor adds. Its presence is the
// editor-light marker, so runtime consumers can tell an editor light from a
// scene light even if the player later renames it. Also exposes the wrapped
// Light for callers.
[RequireComponent(typeof(Light))]
public class SceneLight : MonoBehaviour
{
    public Light Light
    {
        // Looked up on every access. RequireComponent keeps a Light on this object, so the result
        // is not expected to be null.
        get { return GetComponent<Light>(); }
    }
}
