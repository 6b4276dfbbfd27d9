/*
 * Static helpers that let non-ECS code create, destroy or toggle entities in the default, client
 * or server world. ThrowComponentIntoWorld is the shared path: it creates an entity, adds T, and
 * writes the value only when it differs from default(T). The default and server variants hand
 * their world to it and get Entity.Null when that world is null, while the client variant throws
 * instead.
 */
using System;
using DORVILIN.Bootstrap;
using DORVILIN.Component.Extensions;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Helpers
{
    public struct MonoEcsBridge
    {
        public static Entity ThrowComponentIntoDefaultWorld<T>(T component = default) where T : unmanaged, IComponentData
        {
            return ThrowComponentIntoWorld(World.DefaultGameObjectInjectionWorld, component);
        }

        public static Entity ThrowComponentIntoWorld<T>(World world, T component = default)
            where T : unmanaged, IComponentData
        {
            // A null world creates nothing and returns Entity.Null, which callers need to check.
            if (world == null)
            {
                return Entity.Null;
            }

            var entity = world.EntityManager.CreateEntity();
            world.EntityManager.AddComponent<T>(entity);
            // A default value is left as AddComponent set it, so passing default(T) and passing
            // nothing behave the same.
            if (!component.Equals(default(T)))
            {
                world.EntityManager.SetComponentData<T>(entity, component);
            }
            return entity;
        }

        public static Entity ThrowComponentIntoClientWorld<T>(T component = default)
            where T : unmanaged, IComponentData
        {
            var clientWorld = NetCodeWorlds.ClientWorld;
            if (clientWorld == null)
            {
                throw new ArgumentNullException("ClientWorld is null!");
            }

            return ThrowComponentIntoWorld(clientWorld, component);
        }

        public static Entity ThrowComponentIntoServerWorld<T>(T component = default)
            where T : unmanaged, IComponentData
        {
            return ThrowComponentIntoWorld(NetCodeWorlds.ServerWorld, component);
        }

        /// <summary>
        /// T is not used: the whole entity is destroyed, not only the component.
        /// </summary>
        public static void DestroyComponentInDefaultWorld<T>(Entity entity) where T : unmanaged, IComponentData
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            em.DestroyEntity(entity);
        }

        public static void DestroyComponentInClientWorld<T>(Entity entity) where T : unmanaged, IComponentData
        {
            var em = NetCodeWorlds.ClientWorld.EntityManager;
            em.DestroyEntity(entity);
        }
        
        public static void EnableComponentInDefaultWorld<T>(Entity entity, bool enable)  where T : unmanaged, IComponentData, IEnableableComponent
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            em.SetComponentEnableWithAdd<T>(entity, enable);
        }
    }
}
