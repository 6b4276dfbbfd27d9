/*
 * Each frame, this poses bone entities from the first clip in their skeleton root's clip set,
 * sampled at the world's elapsed time. OnUpdate refreshes a read-only clip lookup and schedules a
 * parallel job over the bones. The job measures each sampled bone pose against that bone's clip
 * start pose and applies the difference on top of the bone's stored base transform. It runs before
 * the transform system group, so the new local transforms reach world transforms in the same
 * frame.
 */
using DORVILIN.Mechanics.Components;
using Draviro.Kinemation;
using Draviro.Transforms;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Player
{
    [BurstCompile]
    [UpdateBefore(typeof(Unity.Transforms.TransformSystemGroup))]
    [WorldSystemFilter(Unity.Entities.WorldSystemFilterFlags.ClientSimulation, Unity.Entities.WorldSystemFilterFlags.Default)]
    public partial struct SingleClipHumanoidPlayerSystem : ISystem
    {
        /// <summary>
        /// Built once in OnCreate, then refreshed in every OnUpdate before the job gets it.
        /// </summary>
        private ComponentLookup<ClipSetStorage> _clipLookup;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Without any ClipSetStorage entity the system does not update.
            state.RequireForUpdate<ClipSetStorage>();
            _clipLookup = state.GetComponentLookup<ClipSetStorage>(isReadOnly: true);
        }

        [BurstCompile]
        private partial struct ExposedJob : Unity.Entities.IJobEntity
        {
            [ReadOnly]
            public ComponentLookup<ClipSetStorage> clipLookup;
            /// <summary>
            /// World elapsed time in seconds, narrowed from double to float.
            /// </summary>
            public float et;

            public void Execute(ref Unity.Transforms.LocalTransform transform, in BoneIndex boneIndex, in BoneOwningSkeletonReference skeletonRef, in RelativeAnimationBaseTransform baseTransform, in RelativeAnimationClipStartPose clipStartPose)
            {
                // Bone index 0 and below are skipped, so their transforms stay as they are.
                if (boneIndex.index <= 0)
                    return;
                if (!clipLookup.HasComponent(skeletonRef.skeletonRoot))
                    return;

                var clips = clipLookup[skeletonRef.skeletonRoot];
                ref var clip = ref clips.blob.Value.clips[0];
                float clipTime = clip.LoopToClipTime(et);
                var sample = clip.SampleBone(boneIndex.index, clipTime);
                // The change from the clip start pose to the sampled pose, not the absolute
                // sampled pose.
                var relTransform = qvvs.inversemul(in clipStartPose.Value, in sample);
                // Stretch is fixed at 1 and the world index at 0, since LocalTransform has no slot
                // for either.
                TransformQvvs localTransform = new(baseTransform.Value.Position, baseTransform.Value.Rotation, baseTransform.Value.Scale, new float3(1f, 1f, 1f), 0);

                TransformQvvs updatedLocalTransform = localTransform;
                // Writes the base transform combined with the relative change into the copy.
                qvvs.mul(ref updatedLocalTransform, in localTransform, in relTransform);

                transform = LocalTransform.FromPositionRotationScale
                (
                    updatedLocalTransform.position,
                    updatedLocalTransform.rotation,
                    updatedLocalTransform.scale
                );
            }
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The lookup must be refreshed each frame before it is passed to a scheduled job.
            _clipLookup.Update(ref state);
            state.Dependency = new ExposedJob
            {
                clipLookup = _clipLookup,
                et = (float)state.WorldUnmanaged.Time.ElapsedTime,
            }.ScheduleParallel(state.Dependency);
        }
    }
}
