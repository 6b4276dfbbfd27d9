/*
 * Flattens each shadow hierarchy into an entity's OptimizedBoneTransform buffer by walking its
 * Transform tree breadth-first from the root. Each bone stores its local rotation, position,
 * uniform scale and stretch, with context32 holding the buffer index of its parent.
 */
using Unity.Entities;
using Unity.Mathematics;
using Draviro.Transforms.Authoring;
using Draviro.Transforms;
using UnityEngine;
using System.Collections.Generic;

namespace Draviro.Kinemation.Authoring.Systems
{
    [RequireMatchingQueriesForUpdate]
    [DisableAutoCreation]
    public unsafe partial class BuildOptimizedBoneTransformsSystem : SystemBase
    {
        /// <summary>
        /// Reused across updates; each entry pairs a Transform with the buffer index of its parent.
        /// </summary>
        Queue<(Transform transform, int ctx)> m_breadthQueue;

        protected override void OnUpdate()
        {
            if (m_breadthQueue == null)
                m_breadthQueue = new Queue<(Transform transform, int ctx)>();

            foreach ((var buffer, var reference) in
                     SystemAPI.Query<DynamicBuffer<OptimizedBoneTransform>,
                                     ShadowHierarchyReference>().WithOptions(EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities))
            {
                m_breadthQueue.Clear();
                // The root has no parent, so its parent index is -1.
                m_breadthQueue.Enqueue((reference.shadowHierarchyRoot.Value.transform, -1));
                while (m_breadthQueue.Count > 0)
                {
                    var  element = m_breadthQueue.Dequeue();
                    var  tx      = element.transform;
                    var  ctx     = element.ctx;
                    // Taken before Add, so it is the index this bone will occupy. For example, the
                    // root lands at index 0 when the buffer starts empty, and its children then
                    // carry 0.
                    var  count   = buffer.Length;
                    float scale = default;
                    float3 stretch = default;
                    TransformBakeUtils.GetScaleAndStretch(tx.localScale, ref scale, ref stretch);
                    buffer.Add(new OptimizedBoneTransform
                    {
                        boneTransform = new TransformQvvs
                        {
                            rotation  = tx.localRotation,
                            position  = tx.localPosition,
                            context32 = ctx,
                            stretch   = stretch,
                            scale     = scale
                        }
                    });
                    // Breadth-first order places every parent before its children in the buffer.
                    for (int i = 0; i < tx.childCount; i++)
                    {
                        var child = tx.GetChild(i);
                        m_breadthQueue.Enqueue((child, count));
                    }
                }
            }

            // Drops any remaining Transform references between updates.
            m_breadthQueue.Clear();
        }
    }
}
