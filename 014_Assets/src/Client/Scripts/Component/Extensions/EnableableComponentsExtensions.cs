/*
 * Extension helpers that put an enableable component into a wanted enabled state, adding the
 * component first when the entity lacks it. The variants differ in where they write: a parallel
 * command buffer with a sort key, a plain command buffer, or the EntityManager directly. They also
 * differ in how they check whether the component is present: through a ComponentLookup or through
 * the EntityManager. Command-buffer variants only record commands, so the add and the flag change
 * take effect at playback in the order recorded. EntityManager variants apply at once.
 */
using Unity.Entities;

namespace DORVILIN.Component.Extensions
{
    public static class EnableableComponentsExtensions
    {
        /// <summary>
        /// Records commands only when the state would change. A missing component is added and then
        /// set, and an existing one is touched only if its flag is the opposite of enable. Example:
        /// with enable true on a component that is already enabled, nothing is recorded. sortKey
        /// orders playback of commands recorded from different threads.
        /// </summary>
        public static void SwitchComponentEnableAndCheckAddByLookup<T>(this EntityCommandBuffer.ParallelWriter ecb, int sortKey, Entity entity, in ComponentLookup<T> lookup, bool enable)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                ecb.AddComponent<T>(sortKey, entity);
                ecb.SetComponentEnabled<T>(sortKey, entity, enable);
            }
            else if (lookup.IsComponentEnabled(entity) == !enable)
            {
                ecb.SetComponentEnabled<T>(sortKey, entity, enable);
            }
        }

        /// <summary>
        /// Unlike the method above, this always records the enable flag, even when it already
        /// matches.
        /// </summary>
        public static void AddSetComponentEnableByLookup<T>(this EntityCommandBuffer.ParallelWriter ecb, int sortKey, Entity entity, in ComponentLookup<T> lookup, bool enable)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                ecb.AddComponent<T>(sortKey, entity);
            }
            ecb.SetComponentEnabled<T>(sortKey, entity, enable);
        }

        /// <summary>
        /// Toggles the flag. A missing component is only added, and newly added enableable
        /// components start enabled, so the first call on such an entity acts as switching it on.
        /// </summary>
        public static void SwitchComponentEnableByLookup<T>(this EntityCommandBuffer ecb, Entity entity, in ComponentLookup<T> lookup)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                ecb.AddComponent<T>(entity);
            }
            else if (!lookup.IsComponentEnabled(entity))
            {
                ecb.SetComponentEnabled<T>(entity, true);
            }
            else
            {
                ecb.SetComponentEnabled<T>(entity, false);
            }
        }

        public static void SetComponentEnableWithAdd<T>(this EntityCommandBuffer ecb, in EntityManager manager, Entity entity, bool enable)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!manager.HasComponent<T>(entity))
            {
                ecb.AddComponent<T>(entity);
            }
            ecb.SetComponentEnabled<T>(entity, enable);
        }

        /// <summary>
        /// Writes value on every call, overwriting existing data, and uses default(T) when value is
        /// omitted. The lookup is read only for the presence check, while every write goes through
        /// the manager immediately.
        /// </summary>
        public static void SetComponentEnableWithAdd<T>(this ComponentLookup<T> lookup, EntityManager manager, Entity entity, bool enable, T value = default)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                manager.AddComponent<T>(entity);
            }
            manager.SetComponentData(entity, value);
            manager.SetComponentEnabled<T>(entity, enable);
        }

        /// <summary>
        /// Deferred form of the method above. AddComponent, SetComponent and SetComponentEnabled
        /// are recorded in that order, so at playback the data write lands on the freshly added
        /// component.
        /// </summary>
        public static void SetComponentEnableWithAdd<T>(this ComponentLookup<T> lookup, EntityCommandBuffer ecb, Entity entity, bool enable, T value = default)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                ecb.AddComponent<T>(entity);
            }
            ecb.SetComponent(entity, value);
            ecb.SetComponentEnabled<T>(entity, enable);
        }

        public static void SetComponentEnableWithAdd<T>(this ComponentLookup<T> lookup, int sortKey, EntityCommandBuffer.ParallelWriter ecb, Entity entity, bool value)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!lookup.HasComponent(entity))
            {
                ecb.AddComponent<T>(sortKey, entity);
            }
            ecb.SetComponentEnabled<T>(sortKey, entity, value);
        }

        /// <summary>
        /// Same as the lookup overload that takes an EntityManager, except that presence is checked
        /// through the manager itself.
        /// </summary>
        public static void SetComponentEnableWithAdd<T>(this EntityManager manager, Entity entity, bool enable, T value = default)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!manager.HasComponent<T>(entity))
            {
                manager.AddComponent<T>(entity);
            }
            manager.SetComponentData(entity, value);
            manager.SetComponentEnabled<T>(entity, enable);
        }

        /// <summary>
        /// Leaves any existing component data untouched: it only adds the component when missing
        /// and then sets the flag.
        /// </summary>
        public static void SetComponentEnableWithAdd<T>(this EntityManager manager, Entity entity, bool enable)
            where T : unmanaged, IComponentData, IEnableableComponent
        {
            if (!manager.HasComponent<T>(entity))
            {
                manager.AddComponent<T>(entity);
            }
            manager.SetComponentEnabled<T>(entity, enable);
        }
    }
}
