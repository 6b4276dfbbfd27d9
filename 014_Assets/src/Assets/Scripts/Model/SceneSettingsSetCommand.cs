using UnityEngine;

// Undoable capture of the viewport camera pose (the scene's default
// camera). CameraState is the snapshot; SetCameraCommand is the IEditorCommand.
public struct CameraState
{
    public bool Has;
    public Vector3 Pos;
    public Quaternion Rot;
    public float Fov;

    public static CameraState Capture(SceneSettings s)
    {
        // Has is captured too, so undo can restore a scene that had no saved camera.
        return new CameraState { Has = s.HasCamera, Pos = s.CamPos, Rot = s.CamRot, Fov = s.CamFov };
    }

    public void ApplyTo(SceneSettings s)
    {
        s.HasCamera = Has;
        s.CamPos = Pos;
        s.CamRot = Rot;
        s.CamFov = Fov;
    }
}

public class SetCameraCommand : IEditorCommand
{
    private readonly SceneSettings _settings;
    private readonly CameraState _before, _after;

    public SetCameraCommand(SceneSettings settings, CameraState before, CameraState after)
    {
        _settings = settings; _before = before; _after = after;
    }

    /// <summary>
    /// With null settings, both Undo and Redo do nothing.
    /// </summary>
    public void Undo() { if (_settings != null) _before.ApplyTo(_settings); }
    public void Redo() { if (_settings != null) _after.ApplyTo(_settings); }
    public bool TryMerge(IEditorCommand newer) { return false; }  // one discrete jump
    /// <summary>
    /// Holds only value snapshots, so there is nothing to release.
    /// </summary>
    public void Discard() { }
}
