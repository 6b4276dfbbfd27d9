using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// World-space ground grid that follows the active camera. A single big quad with the grid material, snapped to `cellSize`
/// increments from the camera XZ. Hidden entirely when `_on` is false.
/// </summary>
public class GridController : MonoBehaviour
{
    [SerializeField] private Material _gridMaterial;
    [SerializeField] private Camera _camera;

    private MeshFilter _mf;
    private MeshRenderer _mr;
    private Mesh _quad;
    private Material _matInstance;
    private float _fade = 20f;
    private float _cell = 1f;
    private bool _on;

    /// <summary>Applies a fresh grid configuration. When <paramref name="on"/> is false the quad renderer is disabled.</summary>
    public void Build(bool on, float fadeDistance, float cell, Color color)
    {
        Ensure();
        _on = on;
        // Fade distance is at least 1 and cell size at least 0.05, so the snapping below never
        // divides by zero.
        _fade = Mathf.Max(1f, fadeDistance);
        _cell = Mathf.Max(0.05f, cell);

        // Clearing `_on` also stops LateUpdate from moving the grid.
        _mr.enabled = on;
        if (!on)
        {
            return;
        }

        // FadeDistance is in world units from the camera (so a quad of half-extent _fade * 1.5 guarantees the fog kills any
        // seam under the shader).
        float extent = _fade * 1.5f;
        _quad.SetVertices(new[]
        {
            new Vector3(-extent, 0f, -extent),
            new Vector3(extent, 0f, -extent),
            new Vector3(extent, 0f, extent),
            new Vector3(-extent, 0f, extent),
        });
        // Without this, culling would use the old ±1 bounds and drop the enlarged quad.
        _quad.RecalculateBounds();

        if (_matInstance != null)
        {
            if (_matInstance.HasProperty("_CellSize")) _matInstance.SetFloat("_CellSize", _cell);
            if (_matInstance.HasProperty("_LineColor")) _matInstance.SetColor("_LineColor", color);
            if (_matInstance.HasProperty("_FadeDistance")) _matInstance.SetFloat("_FadeDistance", _fade);
        }

        // Placed at once, so the grid is not off-centre until the next LateUpdate.
        FollowCamera();
    }

    private void LateUpdate()
    {
        if (!_on)
        {
            return;
        }
        FollowCamera();
    }

    /// <summary>Re-anchors the grid centre to the camera XZ (snapped to cellSize increments so the stationary lines stay put).</summary>
    private void FollowCamera()
    {
        Camera cam = _camera != null ? _camera : Camera.main;
        if (cam == null) return;
        Vector3 cp = cam.transform.position;
        float c = Mathf.Max(0.05f, _cell);
        // Y is pinned to 0. For example, cell 0.5 and camera x 3.3 give round(6.6)·0.5 = 3.5.
        Vector3 p = new Vector3(Mathf.Round(cp.x / c) * c, 0f, Mathf.Round(cp.z / c) * c);
        transform.position = p;
    }

    private void Ensure()
    {
        if (_quad == null)
        {
            _quad = new Mesh { name = "GridQuad" };
            _quad.SetVertices(new[]
            {
                new Vector3(-1f, 0f, -1f),
                new Vector3(1f, 0f, -1f),
                new Vector3(1f, 0f, 1f),
                new Vector3(-1f, 0f, 1f),
            });
            _quad.SetTriangles(new[] { 0, 1, 2, 0, 2, 3 }, 0);
            _quad.RecalculateBounds();
        }
        _mf = GetComponent<MeshFilter>();
        if (_mf == null) _mf = gameObject.AddComponent<MeshFilter>();
        _mf.sharedMesh = _quad;

        _mr = GetComponent<MeshRenderer>();
        if (_mr == null) _mr = gameObject.AddComponent<MeshRenderer>();
        if (_matInstance == null && _gridMaterial != null)
        {
            // A per-instance copy, so SetFloat/SetColor never change the shared material asset.
            _matInstance = new Material(_gridMaterial);
            _mr.sharedMaterial = _matInstance;
        }
        _mr.shadowCastingMode = ShadowCastingMode.Off;
        _mr.receiveShadows = false;
    }
}
