/*
 * Exercises skeleton baking and clip sampling. A test authoring component and baker give the
 * baking systems a skeleton root with one skinned mesh to bind, an empty bone buffer and its
 * shadow hierarchy. The first test bakes a three-object hierarchy in a bare world and checks the
 * binding and the bones. The second builds a two-bone clip blob by hand, attaches it to a skeleton
 * in the client world of a ProgramWorlds, and checks the bone positions at half the clip.
 */
using DORVILIN.Mechanics.Components;
using Draviro.Kinemation;
using Draviro.Kinemation.Authoring;
using Draviro.Transforms;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace DORVILIN.Tests.Players
{
    // What Kinemation's skeleton baker (outside package) hands the baking systems: the skinned meshes to bind and the bone hierarchy.
    public class TestSkeletonAuthoring : MonoBehaviour { public GameObject mesh; }
    class TestSkeletonBaker : Baker<TestSkeletonAuthoring>
    {
        /// <summary>
        /// Makes the root a dynamic entity, adds the mesh's renderable entity as the one to bind,
        /// leaves OptimizedBoneTransform empty for the baking systems to fill, and points
        /// ShadowHierarchyReference at the root GameObject.
        /// </summary>
        public override void Bake(TestSkeletonAuthoring a)
        {
            var e = GetEntity(TransformUsageFlags.Dynamic);
            AddBuffer<AutoBindSkinnedMeshToSkeleton>(e).Add(new AutoBindSkinnedMeshToSkeleton { skinnedMeshEntity = GetEntity(a.mesh, TransformUsageFlags.Renderable) });
            AddBuffer<OptimizedBoneTransform>(e);
            AddComponent(e, new ShadowHierarchyReference { shadowHierarchyRoot = a.gameObject });
        }
    }

    [Collection("ECS worlds")]
    public class AnimationTests
    {
        /// <summary>
        /// A pose with only a position set: identity rotation, scale 1, stretch 1 and 0 in the last
        /// field.
        /// </summary>
        static TransformQvvs At(float3 p) => new TransformQvvs(p, quaternion.identity, 1f, new float3(1f), 0);

        [Fact]
        public void BakingBindsTheSkinnedMeshToItsSkeletonAndBuildsTheOptimizedBones()
        {
            using var world = new World("AnimationBaking");
            var root = new GameObject("Skeleton");
            var bone = new GameObject("Bone"); bone.transform.SetParent(root.transform); bone.transform.localPosition = new Vector3(0, 1, 0);
            var mesh = new GameObject("Mesh"); mesh.transform.SetParent(root.transform);
            root.AddComponent<TestSkeletonAuthoring>().mesh = mesh;
            var skeleton = BakingUtility.BakeGameObjects(world, root)[0];
            var em = world.EntityManager;

            var bound = em.CreateEntityQuery(typeof(BindSkeletonRoot)).ToEntityArray(Allocator.Temp);
            Assert.Equal(1, bound.Length);
            Assert.Equal(skeleton, em.GetComponentData<BindSkeletonRoot>(bound[0]).root);
            var bones = em.GetBuffer<OptimizedBoneTransform>(skeleton);
            // The root, Bone and Mesh give three entries in that order, so the entry at index 1
            // carries Bone's local position (0,1,0); the first entry's context32 is -1 and both
            // children's is 0.
            Assert.Equal(3, bones.Length);
            Assert.Equal((-1, 0, 0), (bones[0].boneTransform.context32, bones[1].boneTransform.context32, bones[2].boneTransform.context32));
            Assert.Equal(new float3(0, 1, 0), bones[1].boneTransform.position);
            // The bind request buffer must be gone from the skeleton after baking.
            Assert.False(em.HasBuffer<AutoBindSkinnedMeshToSkeleton>(skeleton));
        }

        [Fact]
        public void AtHalfTheClipEachBoneSitsHalfwayBetweenItsKeyframesRelativeToItsStartPose()
        {
            // Ten 60 Hz ticks long, so five ticks reach the middle.
            const float duration = 10f / 60;
            var b = new BlobBuilder(Allocator.Temp);
            ref var set = ref b.ConstructRoot<SkeletonClipSetBlob>();
            var clips = b.Allocate(ref set.clips, 1);
            clips[0].duration = duration;
            var bones = b.Allocate(ref clips[0].bones, 2);
            // Row i holds bone i's keyframe positions at time 0 and at duration: the hip moves
            // from (0,0,0) to (0,0,4), the arm from (1,0,0) to (3,0,0).
            float3[,] keys = { { new float3(0, 0, 0), new float3(0, 0, 4) }, { new float3(1, 0, 0), new float3(3, 0, 0) } };
            for (int i = 0; i < 2; i++)
            {
                var k = b.Allocate(ref bones[i], 2);
                k[0] = new BoneKeyframe { time = 0, value = At(keys[i, 0]) };
                k[1] = new BoneKeyframe { time = duration, value = At(keys[i, 1]) };
            }
            // Allocated as persistent because the builder is disposed on the next line while the
            // skeleton keeps using the blob; the blob itself is disposed at the end of the test.
            var blob = b.CreateBlobAssetReference<SkeletonClipSetBlob>(Allocator.Persistent);
            b.Dispose();

            using var worlds = new DORVILIN.Tests.Net.ProgramWorlds();
            var em = worlds.C;
            var skeleton = em.CreateEntity();
            em.AddComponentData(skeleton, new ClipSetStorage { blob = blob });
            // BoneIndex picks the bone's track in the clip, and BoneOwningSkeletonReference points
            // at the entity holding the clip set.
            Entity Bone(short index, float3 position)
            {
                var e = em.CreateEntity();
                em.AddComponentData(e, LocalTransform.FromPosition(position));
                em.AddComponentData(e, new BoneIndex { index = index });
                em.AddComponentData(e, new BoneOwningSkeletonReference { skeletonRoot = skeleton });
                return e;
            }
            var (hip, arm) = (Bone(0, float3.zero), Bone(1, new float3(0, 1, 0)));
            worlds.Tick(3); // with the 2 ticks of connecting, 5 ticks of 1/60 s: half the clip

            // The arm's start pose records its first keyframe, (1,0,0).
            Assert.Equal(At(keys[1, 0]).position, em.GetComponentData<RelativeAnimationClipStartPose>(arm).Value.position);
            var (h, a) = (em.GetComponentData<LocalTransform>(hip).Position, em.GetComponentData<LocalTransform>(arm).Position);
            Assert.True(math.distance(h, new float3(0, 0, 2)) < 1e-4f, $"hip at {h}");
            // The hip is halfway from (0,0,0) to (0,0,4), at (0,0,2); the arm is halfway at
            // (2,0,0), which is 1 unit past its start key, and that offset added to its own
            // position (0,1,0) gives (1,1,0).
            Assert.True(math.distance(a, new float3(1, 1, 0)) < 1e-4f, $"arm at {a}");
            Assert.True(em.HasComponent<DisableRendering>(hip));
            blob.Dispose();
        }
    }
}
