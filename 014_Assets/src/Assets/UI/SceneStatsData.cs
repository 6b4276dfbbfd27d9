/// <summary>Scene budget totals computed by <see cref="SceneStats.Compute"/>.</summary>
public struct SceneStatsData
{
    public int Models;
    public long Vertices;
    public int Materials;
    public long TextureBytes;
}
