using UnityEngine;

/// <summary>
/// Applies user-saved startup defaults once when the editor scene begins.
/// </summary>
public class TabSectionBootstrap : MonoBehaviour
{
    [SerializeField] EnvironmentSection _environment;
    [SerializeField] GridSection _grid;
    [SerializeField] PostProcessSection _postFx;

    /// <summary>
    /// Runs in Start, after every Awake in the scene, so each section is initialized before startup
    /// defaults apply.
    /// </summary>
    void Start()
    {
        if (_environment != null) _environment.ApplySceneStartup();
        if (_grid != null) _grid.ApplySceneStartup();
        if (_postFx != null) _postFx.ApplySceneStartup();
    }
}
