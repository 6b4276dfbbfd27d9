/*
 * Bakes drag and grab data onto entities, places a held object on the surface a player hit (server
 * only), and offers a client helper that moves an entity far below the scene. AttachPickUpSystem
 * works from approved hit markers: it reads the character's GrabberComponent, checks that the held
 * entity's GrabbableTag still names that character, computes a surface pose, then clears both the
 * tag's holder and the grabber's reference. Approval is consumed before placement is attempted, so
 * each approval yields at most one try.
 */
using System;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Physics;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Draviro.Transforms;
using DORVILIN.Serialization.Wire.Entities;
using UnityEngine.InputSystem.XR;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;

public class StyledMonoBehaviour : MonoBehaviour
{

}

public class StyledScriptableObject : ScriptableObject
{

}

public class PhysDraggerAuth : MonoBehaviour
{
    public float SpringForce;
    public float Damping;

    private class Baker : Baker<PhysDraggerAuth>
    {
        public override void Bake(PhysDraggerAuth authoring)
        {
            // Dynamic usage keeps a LocalTransform on the entity, which placement later
            // overwrites.
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            // Copies the inspector's spring and damping values; RaycastConstantData starts with
            // default values.
            AddComponent(entity, new PhysDragger()
            {
                Damping = authoring.Damping,
                SpringForce = authoring.SpringForce
            });
            AddComponent(entity, new RaycastConstantData());
        }
    }
}

[Obsolete("Use the PickUp graph data node with AddComponent in Both worlds.")]
public class AttachAuth : MonoBehaviour
{
    public class AttachBaker : Baker<AttachAuth>
    {
        public override void Bake(AttachAuth authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);


            AddComponent<GrabbableTag>(entity);
            AddComponent<RaycastData>(entity);
            //normal duplicate request
            AddBuffer<RenderableDuplicateReference>(entity);
            // Both requests start at y = -10000, the same far-below height Hide uses; the second
            // differs only by its overlay flag.
            var extraRequest = AddBuffer<RenderDuplicateRequest>(entity);
            extraRequest.Add(new RenderDuplicateRequest() { InitPostion = new float3(0, -10000, 0) });
            //overlay request
            extraRequest.Add(new RenderDuplicateRequest() { InitPostion = new float3(0, -10000, 0), IsOverlay = true });
        }
    }
}

[BurstCompile]
[UpdateBefore(typeof(GrabSystem))]
[DisableAutoCreation]
public partial struct AttachPickUpSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        // The system does not update until at least one FirstPersonPlayer exists.
        state.RequireForUpdate<FirstPersonPlayer>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        if (!state.WorldUnmanaged.IsServer())
            return;

        var em = state.EntityManager;

        foreach (var (player, hitMarker) in SystemAPI.Query<FirstPersonPlayer, RefRW<ServerHitMarker>>())
        {
            Entity character = player.ControlledCharacter;
            if (hitMarker.ValueRO.isAproved && em.HasComponent<GrabberComponent>(character))
            {
                GrabberComponent grabberComponent = em.GetComponentData<GrabberComponent>(character);

                Entity grabberEntity = grabberComponent.grabbedEntity;
                // With an empty hand the approval is not consumed, so it waits until the character
                // holds something.
                if (grabberEntity == Entity.Null)
                    continue;

                // Cleared before the checks below, so a failed check still spends this approval.
                hitMarker.ValueRW.isAproved = false;
                // The held entity was destroyed, so only the stale reference is dropped.
                if (!em.Exists(grabberEntity))
                {
                    grabberComponent.grabbedEntity = Entity.Null;
                    em.SetComponentData(character, grabberComponent);
                    continue;
                }
                // A hit on the held object itself, or on a destroyed victim, places nothing.
                if (em.Exists(hitMarker.ValueRO.Victim) && hitMarker.ValueRO.Victim != grabberEntity)
                {
                    if (!em.HasComponent<GrabbableTag>(grabberEntity))
                        continue;

                    GrabbableTag tag = em.GetComponentData<GrabbableTag>(grabberEntity);

                    // Another character holds this object, so it is left alone.
                    if (tag.Holder != character)
                        continue;

                    // Without a valid pose the object stays held.
                    if (!SurfacePlacement.TryCalculate(em, grabberEntity, hitMarker.ValueRO.HitPoint, hitMarker.ValueRO.HitNormal, out LocalTransform newPosition))
                        continue;

                    em.SetComponentData(grabberEntity, newPosition);

                    // Releasing both sides keeps the tag and the grabber consistent with each
                    // other.
                    tag.Holder = Entity.Null;
                    em.SetComponentData(grabberEntity, tag);

                    grabberComponent.grabbedEntity = Entity.Null;
                    em.SetComponentData(character, grabberComponent);
                }
            }
        }
    }
}

[BurstCompile]
[DisableAutoCreation]
public partial struct GrabInitSystemClient : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<GrabberComponent>();
    }

    static void Hide(EntityManager manager, Entity entity)
    {
        // Entities without a LocalTransform are left where they are.
        if (!manager.HasComponent<LocalTransform>(entity))
            return;
        LocalTransform transform = manager.GetComponentData<LocalTransform>(entity);
        transform.Position = new float3(0, -10000, 0);
        manager.SetComponentData(entity, transform);
    }
}
