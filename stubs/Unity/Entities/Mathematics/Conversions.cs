// Stand-in for Unity.Mathematics' conversions to and from UnityEngine's Vector2/3/4, Quaternion and Matrix4x4.
using UnityEngine;
namespace Unity.Mathematics
{
    public partial struct float2 { public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y); public static implicit operator float2(Vector2 v) => new float2(v.x, v.y); }
    public partial struct float3 { public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z); public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z); }
    public partial struct float4 { public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w); }
    public partial struct quaternion
    {
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
    public partial struct float4x4 { public static implicit operator float4x4(Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3)); }
}
