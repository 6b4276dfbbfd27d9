// Stand-in for Unity.Mathematics vector swizzles (only those the callers read).
namespace Unity.Mathematics
{
    public partial struct float4 { public float3 xyz => new float3(x, y, z); }
}
