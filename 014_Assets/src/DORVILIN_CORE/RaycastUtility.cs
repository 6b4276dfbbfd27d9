/*
 * Casts rays through a physics collision world, always using one fixed collision filter.
 */
using Unity.Physics;
using Unity.Mathematics;
using Unity.Transforms;

public struct RaycastUtility
{
    public static bool Raycast(CollisionWorld collisionWorld, float3 rayFrom, float3 rayTo, out RaycastHit hit)
    {
        RaycastInput rayInput = GetRaycastInput(rayFrom, rayTo);
        bool haveHit = collisionWorld.CastRay(rayInput, out hit);
        return haveHit;
    }
    public static bool Raycast(CollisionWorld collisionWorld, float3 rayFrom, float3 rayTo)
    {
        RaycastInput rayInput = GetRaycastInput(rayFrom, rayTo);
        // The hit is discarded; only whether anything was hit is returned.
        bool haveHit = collisionWorld.CastRay(rayInput, out RaycastHit hit);
        return haveHit;
    }

    public static CollisionFilter GetCollisionFilter()
    {
        // Places the ray in bit 3 (value 8) and lets it hit every layer except bit 1, i.e.
        // 0xFFFFFFFD; GroupIndex 0 leaves the decision to these masks.
        CollisionFilter filter = new CollisionFilter()
        {
            BelongsTo = 1u << 3,
            CollidesWith =  ~0u & ~(1u << 1),
            GroupIndex = 0
        };
        return filter;
    }

    public static RaycastInput GetRaycastInput(float3 rayFrom, float3 rayTo)
    {
        RaycastInput rayInput = new RaycastInput()
        {
            Start = rayFrom,
            End = rayTo,
            Filter = GetCollisionFilter()               
        };
        return rayInput;
    }
}
