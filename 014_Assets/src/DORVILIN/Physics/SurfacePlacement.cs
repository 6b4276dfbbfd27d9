/*
 * Computes a pose that rests an entity's bounding box on a surface hit: the rotation is re-aimed
 * so its up axis follows the surface normal, and the position is pushed out along that normal
 * until the box's lowest point touches the hit point plus a clearance. The entity overload gathers
 * rotation, scale, bounds, offset and any post-transform matrix from components, then defers to
 * the pure overload. Both return false and a default transform when the input cannot give a finite
 * result.
 */
using DORVILIN.Mechanics.Components;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Physics
{
    public static class SurfacePlacement
    {
        public static bool TryCalculate(EntityManager manager, Entity entity, float3 hitPoint, float3 hitNormal, out LocalTransform result)
        {
            result = default;
            // Parented entities are refused, since their LocalTransform is relative to the parent
            // rather than in the hit's space.
            if (!manager.HasComponent<PickUpSettings>(entity) || !manager.HasComponent<LocalTransform>(entity) || manager.HasComponent<Parent>(entity))
                return false;
            var settings = manager.GetComponentData<PickUpSettings>(entity);
            var transform = manager.GetComponentData<LocalTransform>(entity);
            var postTransform = manager.HasComponent<PostTransformMatrix>(entity) ? manager.GetComponentData<PostTransformMatrix>(entity).Value : float4x4.identity;
            return TryCalculate(hitPoint, hitNormal, transform.Rotation, transform.Scale, settings.BoundsCenter, settings.BoundsExtents, postTransform, settings.SurfaceOffset, out result);
        }

        public static bool TryCalculate(float3 hitPoint, float3 hitNormal, quaternion rotation, float scale, float3 center, float3 extents, float4x4 postTransform, float clearance, out LocalTransform result)
        {
            result = default;
            // Rejects non-finite values, zero or negative scale, negative extents or clearance,
            // and near-zero normal or quaternion before any normalisation can divide by zero.
            if (!math.all(math.isfinite(hitPoint)) || !math.all(math.isfinite(hitNormal)) || !math.all(math.isfinite(rotation.value)) || !math.isfinite(scale) || scale <= 0f || !math.all(math.isfinite(center)) || !math.all(math.isfinite(extents)) || math.any(extents < 0f) || !math.isfinite(clearance) || clearance < 0f || math.lengthsq(hitNormal) < 1e-8f || math.lengthsq(rotation.value) < 1e-8f)
                return false;
            var normal = math.normalize(hitNormal);
            rotation = math.normalize(rotation);
            var forward = math.mul(rotation, math.forward());
            // Projects the current forward onto the surface plane so the heading is kept while the
            // up axis is replaced.
            forward -= normal * math.dot(forward, normal);
            if (math.lengthsq(forward) < 1e-8f)
                forward = math.cross(math.mul(rotation, math.right()), normal);
            rotation = quaternion.LookRotationSafe(math.normalizesafe(forward), normal);
            var localToWorld = math.mul(float4x4.TRS(float3.zero, rotation, new float3(scale)), postTransform);
            var localCenter = math.transform(localToWorld, center);
            var worldExtents = new float3(
                math.dot(normal, localToWorld.c0.xyz),
                math.dot(normal, localToWorld.c1.xyz),
                math.dot(normal, localToWorld.c2.xyz));
            // Support half-size of the oriented box along the normal: each local axis's projection
            // on the normal, weighted by that axis's extent.
            var projectedRadius = math.dot(math.abs(worldExtents), extents);
            // Example: unit scale, identity post-transform, center (0,0.5,0), extents 0.5, upward
            // normal gives radius 0.5 minus center height 0.5, so the box bottom lands exactly on
            // the hit point, raised by the clearance.
            var position = hitPoint + normal * (projectedRadius - math.dot(normal, localCenter) + clearance);
            if (!math.all(math.isfinite(position)))
                return false;
            result = LocalTransform.FromPositionRotationScale(position, rotation, scale);
            return true;
        }
    }
}
