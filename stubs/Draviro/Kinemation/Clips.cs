// Stand-in for Latios Kinemation skeleton clips (as Draviro): a clip is a blob of per-bone keyframes; sampling interpolates them.
using Draviro.Transforms;
using Unity.Entities;
using Unity.Mathematics;

namespace Draviro.Kinemation
{
    public struct BoneKeyframe { public float time; public TransformQvvs value; }

    public struct SkeletonClip
    {
        public float duration;
        public BlobArray<BlobArray<BoneKeyframe>> bones;
        public int boneCount => bones.Length;

        public float LoopToClipTime(float time) => duration > 0f ? time - math.floor(time / duration) * duration : 0f;

        /// <summary>
        /// This stub interpolates stored keyframes linearly (slerp for rotation, context32 from the
        /// earlier key), whereas Latios's SkeletonClip samples ACL-compressed clip data.
        /// </summary>
        public TransformQvvs SampleBone(int boneIndex, float time)
        {
            ref var keys = ref bones[boneIndex];
            if (keys.Length == 0) return TransformQvvs.identity;
            int last = keys.Length - 1;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[last].time) return keys[last].value;
            int i = 1;
            while (keys[i].time < time) i++;
            ref var a = ref keys[i - 1].value;
            ref var b = ref keys[i].value;
            float f = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return new TransformQvvs(math.lerp(a.position, b.position, f), math.slerp(a.rotation, b.rotation, f), math.lerp(a.scale, b.scale, f), math.lerp(a.stretch, b.stretch, f), a.context32);
        }
    }

    public struct SkeletonClipSetBlob { public BlobArray<SkeletonClip> clips; }
}
