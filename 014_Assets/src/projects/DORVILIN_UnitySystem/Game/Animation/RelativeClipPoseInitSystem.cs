/*
 * Records a one-time reference pose for each bone entity in presentation worlds, ahead of the clip
 * player systems. For every bone still lacking both relative components, it stores the bone's
 * current local transform and its skeleton's first clip sampled at time zero. Additions go through
 * a command buffer played back at the end, after which the query no longer matches that bone.
 */
using DORVILIN.Mechanics.Components;
using Draviro.Transforms;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Draviro.Kinemation;
using Unity.Rendering;

[UpdateBefore(typeof(DORVILIN.Player.SingleClipHumanoidPlayerSystem))]
[UpdateBefore(typeof(SingleClipPlayerSystem))]
[WorldSystemFilter(WorldSystemFilterFlags.Presentation)]
public partial struct RelativeClipPoseInitSystem : ISystem
{
    private ComponentLookup<ClipSetStorage> _clipLookup;

    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<ClipSetStorage>();
        _clipLookup = state.GetComponentLookup<ClipSetStorage>(true);
    }

    public void OnUpdate(ref SystemState state)
    {
        _clipLookup.Update(ref state);
        
        // Components cannot be added while the query is being iterated, so additions are deferred
        // until playback.
        var ecb = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);

        foreach (var (localTransform, boneIndex, owning, entity) in
                 SystemAPI.Query<RefRO<LocalTransform>, RefRO<BoneIndex>, RefRO<BoneOwningSkeletonReference>>()
                     .WithNone<RelativeAnimationBaseTransform>()
                     .WithNone<RelativeAnimationClipStartPose>()
                     .WithEntityAccess())
        {
            // Bones whose skeleton root has no clip set are skipped and retried on a later update.
            if (_clipLookup.HasComponent(owning.ValueRO.skeletonRoot) == false)
                continue;

            var storage = _clipLookup[owning.ValueRO.skeletonRoot];
            ref var clip = ref storage.blob.Value.clips[0];

            // A negative index such as -1 is clamped to sample bone 0.
            int index = math.max(0, boneIndex.ValueRO.index);
            var pose = clip.SampleBone(index, 0f);

            ecb.AddComponent(entity, new RelativeAnimationBaseTransform { Value = localTransform.ValueRO });
            ecb.AddComponent(entity, new RelativeAnimationClipStartPose { Value = pose });
            
            // Uses the unclamped index, so only a true index 0 in a multi-bone clip has its
            // rendering disabled.
            if (clip.boneCount > 1 && boneIndex.ValueRO.index == 0)
            {
                if (!state.EntityManager.HasComponent<DisableRendering>(entity))
                {
                    ecb.AddComponent<DisableRendering>(entity);
                }
            }
        }

        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
}
