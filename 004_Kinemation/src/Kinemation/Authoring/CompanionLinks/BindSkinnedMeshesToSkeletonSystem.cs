/*
 * Keeps skinned mesh entities bound to the skeleton entities whose AutoBindSkinnedMeshToSkeleton
 * buffers list them, including prefabs and disabled entities. Each update first clears every
 * existing BindSkeletonRoot, then lets every skeleton re-claim its listed meshes by setting
 * BindSkeletonRoot and BakedParentOverride to the skeleton entity. Any mesh still holding
 * Entity.Null afterwards has both components removed. The three jobs run in a chain on one
 * dependency, and their command buffers are played back only after all of them finish.
 */
using Draviro.Transforms.Authoring;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Draviro.Kinemation.Authoring.Systems
{
    [DisableAutoCreation]
    [RequireMatchingQueriesForUpdate]
    [BurstCompile]
    public partial struct BindSkinnedMeshesToSkeletonsSystem : ISystem
    {
        [BurstCompile]
        [WithOptions(EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities)]
        partial struct ClearJob : IJobEntity
        {
            /// <summary>
            /// Resetting every binding means a mesh that no skeleton claims this update keeps
            /// Entity.Null, which is what UnbindJob looks for.
            /// </summary>
            public void Execute(ref BindSkeletonRoot root)
            {
                root.root = Entity.Null;
            }
        }

        [BurstCompile]
        [WithOptions(EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities)]
        partial struct BindJob : IJobEntity
        {
            /// <summary>
            /// These lookups write to the mesh entities named in the buffer rather than to the
            /// skeleton being iterated, so the parallel restriction is disabled.
            /// </summary>
            [NativeDisableParallelForRestriction] public ComponentLookup<BindSkeletonRoot>         rootLookup;
            [NativeDisableParallelForRestriction] public ComponentLookup<BakedParentOverride>      parentOverrideLookup;
            public EntityCommandBuffer.ParallelWriter                                              ecb;

            public void Execute(Entity entity, [ChunkIndexInQuery] int chunkIndexInQuery, in DynamicBuffer<AutoBindSkinnedMeshToSkeleton> skinnedMeshes)
            {
                foreach (var mesh in skinnedMeshes)
                {
                    // A mesh that lacks the component gets it only at playback, so UnbindJob never
                    // sees that mesh in this update.
                    if (rootLookup.HasComponent(mesh.skinnedMeshEntity))
                        rootLookup[mesh.skinnedMeshEntity] = new BindSkeletonRoot { root = entity };
                    else
                        ecb.AddComponent(chunkIndexInQuery, mesh.skinnedMeshEntity, new BindSkeletonRoot { root = entity });
                    if (parentOverrideLookup.HasComponent(mesh.skinnedMeshEntity))
                    {
                        // The parent override is written only when it names a different skeleton.
                        if (parentOverrideLookup[mesh.skinnedMeshEntity].parent != entity)
                        {
                            parentOverrideLookup[mesh.skinnedMeshEntity] = new BakedParentOverride { parent = entity };
                        }
                    }
                    else
                        ecb.AddComponent(chunkIndexInQuery, mesh.skinnedMeshEntity, new BakedParentOverride { parent = entity });
                }
            }
        }

        [BurstCompile]
        [WithOptions(EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities)]
        partial struct UnbindJob : IJobEntity
        {
            public EntityCommandBuffer.ParallelWriter ecb;

            public void Execute(Entity entity, [ChunkIndexInQuery] int chunkIndexInQuery, ref BindSkeletonRoot root)
            {
                // For example, a mesh that was dropped from its skeleton's buffer stays at
                // Entity.Null after ClearJob, so both of its binding components are stripped.
                if (root.root == Entity.Null)
                {
                    ecb.RemoveComponent<BindSkeletonRoot>(chunkIndexInQuery, entity);
                    ecb.RemoveComponent<BakedParentOverride>(chunkIndexInQuery, entity);
                }
            }
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            state.Dependency = new ClearJob().ScheduleParallel(state.Dependency);
            var ecb          = new EntityCommandBuffer(state.WorldUpdateAllocator);
            state.Dependency = new BindJob
            {
                ecb                  = ecb.AsParallelWriter(),
                rootLookup           = SystemAPI.GetComponentLookup<BindSkeletonRoot>(),
                parentOverrideLookup = SystemAPI.GetComponentLookup<BakedParentOverride>()
            }.ScheduleParallel(state.Dependency);
            // A second buffer makes the removals play back after the additions from BindJob.
            var ecb2         = new EntityCommandBuffer(state.WorldUpdateAllocator);
            state.Dependency = new UnbindJob { ecb = ecb2.AsParallelWriter() }.ScheduleParallel(state.Dependency);

            // The jobs must finish writing commands before either buffer can be played back on the
            // main thread.
            state.CompleteDependency();
            ecb.Playback(state.EntityManager);
            ecb2.Playback(state.EntityManager);
        }
    }
}
