/*
 * Each presentation frame, samples the first clip of a skeleton's clip set at the world's elapsed
 * time and applies it to bone entities as motion relative to a recorded start pose. OnUpdate
 * refreshes a read-only ClipSetStorage lookup and schedules ExposedJob in parallel. The result is
 * written into LocalTransform before the transform systems run.
 */
using DORVILIN.Mechanics.Components;
using Draviro.Kinemation;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

[UpdateBefore(typeof(TransformSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.Presentation)]
[BurstCompile]
public partial struct SingleClipPlayerSystem : ISystem
{
    /// <summary>
    /// Holds the clip set found on each bone's skeleton root entity, not on the bone itself.
    /// </summary>
    ComponentLookup<ClipSetStorage> _clipLookup;
    
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<ClipSetStorage>();
     
        _clipLookup = state.GetComponentLookup<ClipSetStorage>(true);
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        // Must be refreshed each update before the job copies it.
        _clipLookup.Update(ref state);

        state.Dependency = new ExposedJob
        {
            clipLookup = _clipLookup,
            et = (float)state.WorldUnmanaged.Time.ElapsedTime
        }.ScheduleParallel(state.Dependency);
    }
    
    [BurstCompile]
    [WithAll(typeof(BoneIndex),typeof(BoneOwningSkeletonReference), typeof(RelativeAnimationBaseTransform), typeof(RelativeAnimationClipStartPose))]
    partial struct ExposedJob : Unity.Entities.IJobEntity
    {
        [ReadOnly] public ComponentLookup<ClipSetStorage> clipLookup;
        public float et;

        void Execute(ref LocalTransform transform, in BoneIndex boneIndex,
            in BoneOwningSkeletonReference skeletonRef, in RelativeAnimationBaseTransform baseTransform, in RelativeAnimationClipStartPose clipStartPose)
        {
            // Bones whose root has no ClipSetStorage keep their current transform.
            if (!clipLookup.HasComponent(skeletonRef.skeletonRoot))
                return;

            ref var storage = ref clipLookup.GetRefRO(skeletonRef.skeletonRoot).ValueRO.blob.Value;
            ref var clip0 = ref storage.clips[0];
            
            // With a multi-bone clip only bone index 0 is moved; with a one-bone clip every bone
            // entity gets the same motion.
            if (clip0.boneCount > 1 && boneIndex.index != 0)
                return;

            var t = clip0.LoopToClipTime(et);
            var currentPose = clip0.SampleBone(0, t);
            // If the sample equals the start pose, this delta is identity and the bone lands on
            // its base transform.
            var diffPose = Draviro.Transforms.qvvs.inversemul(clipStartPose.Value, currentPose);
            var basePose = new Draviro.Transforms.TransformQvvs(baseTransform.Value.Position, baseTransform.Value.Rotation, baseTransform.Value.Scale, new float3(1f, 1f, 1f), 0);
            var res = basePose;
            Draviro.Transforms.qvvs.mul(ref res, in basePose, in diffPose);
    
            transform = LocalTransform.FromPositionRotationScale(res.position, res.rotation, res.scale);
        }
    }
}
