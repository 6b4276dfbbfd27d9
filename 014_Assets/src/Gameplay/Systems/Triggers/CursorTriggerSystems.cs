/*
 * Turns cursor hover into trigger events on both the client and the server. The client system
 * reads each local player's hover and collects the rules active in client mode. The server system
 * takes the client's claimed hover target and distance from player commands and re-checks them
 * against its own collision world. Each system passes last tick's and this tick's active lists to
 * CursorTriggerUtility.Diff, which fills a fire list. Each fired rule becomes an
 * ActionOverrideEvent on every instance whose EventedObjectElement buffer lists the rule's source
 * instance id.
 */
using System.Collections.Generic;
using DORVILIN.Components;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Ray = UnityEngine.Ray;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Tracks the local player's cursor hover and raises the matching trigger actions on the
    /// client's evented instances through <see cref="ActionOverrideEvent"/>.
    /// </summary>
    [DisableAutoCreation]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial class CursorTriggerClientSystem : SystemBase
    {
        /// <summary>
        /// Instances that can receive events; their ActionOverrideEvent buffers are written on the
        /// main thread.
        /// </summary>
        private EntityQuery _instances;

        /// <summary>
        /// _active holds last tick's hovered rules and _next holds this tick's; the two lists are
        /// swapped after the diff, so neither is reallocated.
        /// </summary>
        private List<(Entity, CursorTriggerRule)> _active = new List<(Entity, CursorTriggerRule)>();
        private List<(Entity, CursorTriggerRule)> _next = new List<(Entity, CursorTriggerRule)>();
        /// <summary>
        /// Rules chosen by Diff this tick; cleared at the start of each update.
        /// </summary>
        private readonly List<CursorTriggerRule> _fire = new List<CursorTriggerRule>();

        [UnityEngine.Scripting.Preserve]
        protected override void OnCreate()
        {
            RequireForUpdate<LocalPlayerInputs>();

            _instances = GetEntityQuery(
                ComponentType.ReadOnly<GhostInstance>(),
                ComponentType.ReadOnly<EventedObjectElement>(),
                ComponentType.ReadWrite<ActionOverrideEvent>());
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            // Buffers are read and written directly through EntityManager below, so pending jobs
            // must finish first.
            CompleteDependency();

            _next.Clear();
            _fire.Clear();

            foreach (var (_, entity) in SystemAPI
                         .Query<RefRO<LocalPlayerInputs>>()
                         .WithEntityAccess()
                         .WithAll<RayData, HitData>())
            {
                // A player with no hover adds nothing to _next, so rules it hovered last tick are
                // missing from the new list when it is diffed.
                if (!CursorTriggerUtility.TryGetHover(EntityManager, entity, CursorTriggerMode.Client,
                        out var surface, out var distance)) continue;

                CursorTriggerUtility.CollectActive(EntityManager, surface, CursorTriggerMode.Client, distance, _next);
            }

            // _next becomes _active right after this call, so the next tick diffs against this
            // tick's result.
            CursorTriggerUtility.Diff(_active, _next, _fire);

            (_active, _next) = (_next, _active);

            // When nothing fired, the temporary entity array is never allocated.
            if (_fire.Count == 0 || _instances.IsEmpty) return;

            var instances = _instances.ToEntityArray(Allocator.Temp);
            try
            {
                foreach (var entity in instances)
                {
                    var events = EntityManager.GetBuffer<EventedObjectElement>(entity, true).AsNativeArray();
                    foreach (var rule in _fire)
                    {
                        // An instance can receive several events in one tick, one for each fired
                        // rule whose source id it lists.
                        if (!events.Contains(new EventedObjectElement(rule.SourceInstanceId))) continue;

                        // The client always passes 1u as the second argument, while the server
                        // passes the rule's Mode.
                        EntityManager.GetBuffer<ActionOverrideEvent>(entity)
                                     .Add(new ActionOverrideEvent(rule.Event, 1u,
                                         rule.SourceInstanceId));
                    }
                }
            }
            finally
            {
                instances.Dispose();
            }
        }
    }

    /// <summary>
    /// Authority over cursor triggers. The client's hover rides in on
    /// <see cref="FirstPersonPlayerCommands"/>; the server keeps it only while it separately
    /// reproduces the raycast against its own physics.
    /// </summary>
    [DisableAutoCreation]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial class CursorTriggerServerSystem : SystemBase
    {
        /// <summary>
        /// Allowed gap between the client's reported distance and the server's own hit distance.
        /// For example, a server hit at 4.0 accepts a reported 4.6 (gap 0.6) but refuses 4.9 (gap
        /// 0.9).
        /// </summary>
        private const float DistanceTolerance = 0.75f;
        /// <summary>
        /// Ticks to wait after a refused claim before verifying it again.
        /// </summary>
        private const int RetryInterval = 10;

        /// <summary>
        /// Per-player hover state. Entries are removed once a player stops matching the query.
        /// </summary>
        private readonly Dictionary<Entity, PlayerHover> _players = new Dictionary<Entity, PlayerHover>();
        private readonly HashSet<Entity> _seen = new HashSet<Entity>();
        private readonly List<Entity> _gone = new List<Entity>();
        private readonly List<(Entity, CursorTriggerRule)> _next = new List<(Entity, CursorTriggerRule)>();
        private readonly List<CursorTriggerRule> _fire = new List<CursorTriggerRule>();

        private sealed class PlayerHover
        {
            /// <summary>
            /// Last target the client reported; comparing against it detects a new claim.
            /// </summary>
            public Entity Claim;
            /// <summary>
            /// Either Claim or Entity.Null; only a verified target activates rules.
            /// </summary>
            public Entity Verified;
            public int RetryIn;
            /// <summary>
            /// Rules active for this player after the last tick, kept separately per player because
            /// _next is shared.
            /// </summary>
            public List<(Entity, CursorTriggerRule)> Active = new List<(Entity, CursorTriggerRule)>();
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnCreate()
        {
            RequireForUpdate<PhysicsWorldSingleton>();
            RequireForUpdate<CursorTriggerRule>();
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            CompleteDependency();

            var collision = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld;
            _seen.Clear();
            _fire.Clear();

            foreach (var (commands, ray, entity) in SystemAPI
                         .Query<RefRO<FirstPersonPlayerCommands>, RefRO<RayData>>()
                         .WithEntityAccess())
            {
                _seen.Add(entity);
                // A new player starts with Claim and Verified set to Null and RetryIn at 0.
                if (!_players.TryGetValue(entity, out var hover)) _players[entity] = hover = new PlayerHover();

                var claim = commands.ValueRO.HoverTarget;
                // Resetting RetryIn to 0 makes the decrement below reach -1, so a new claim is
                // verified on the same tick.
                if (claim != hover.Claim)
                {
                    hover.Claim = claim;
                    hover.Verified = Entity.Null;
                    hover.RetryIn = 0;
                }

                // A verified hover is checked again every tick; a refused claim only every RetryInterval ticks.
                if (hover.Verified != Entity.Null || --hover.RetryIn <= 0)
                {
                    hover.Verified = Verify(in collision, in ray.ValueRO, claim, commands.ValueRO.HoverDistance) ? claim : Entity.Null;
                    // Trace: refused at tick T, RetryIn becomes 10, counts down to 0 at T+10, and
                    // the claim is checked again then.
                    if (hover.Verified == Entity.Null) hover.RetryIn = RetryInterval;
                }

                _next.Clear();
                // The distance passed here is the client-reported one, not the server's raycast
                // distance.
                CursorTriggerUtility.CollectActive(EntityManager, hover.Verified, CursorTriggerMode.Server, commands.ValueRO.HoverDistance, _next);
                CursorTriggerUtility.Diff(hover.Active, _next, _fire);
                hover.Active.Clear();
                // Copies the entries because _next is reused for the next player.
                hover.Active.AddRange(_next);
            }

            // Players that left take their hover with them: its exits fire.
            _gone.Clear();
            foreach (var player in _players.Keys)
                if (!_seen.Contains(player)) _gone.Add(player);
            foreach (var player in _gone)
            {
                _next.Clear();
                // Diffing against an empty list lets Diff pick the rules that were still active
                // for the departed player.
                CursorTriggerUtility.Diff(_players[player].Active, _next, _fire);
                _players.Remove(player);
            }

            // Nothing to deliver, so the evented-instance query is skipped.
            if (_fire.Count == 0) return;

            foreach (var (events, overrides) in SystemAPI
                         .Query<DynamicBuffer<EventedObjectElement>, DynamicBuffer<ActionOverrideEvent>>())
            {
                foreach (var rule in _fire)
                {
                    if (!events.AsNativeArray().Contains(new EventedObjectElement(rule.SourceInstanceId))) continue;

                    // Rule.Mode is sent as the event's second argument.
                    overrides.Add(new ActionOverrideEvent(rule.Event, (uint)rule.Mode, rule.SourceInstanceId));
                }
            }
        }

        private bool Verify(in CollisionWorld collision, in RayData ray, Entity target, float distance)
        {
            // Fails on a Null target, a target that no longer exists, or one without cursor
            // trigger rules.
            if (target == Entity.Null
                || !EntityManager.Exists(target)
                || !EntityManager.HasBuffer<CursorTriggerRule>(target))
            {
                return false;
            }

            // The server's own ray, from RayOrigin to RayPoint, must hit exactly the claimed
            // entity.
            if (!RaycastUtility.Raycast(collision, ray.RayOrigin, ray.RayPoint, out var hit)
                || hit.Entity != target)
            {
                return false;
            }

            // The client's distance only has to land within tolerance of the server's own
            // raycast rather than match exactly.
            var actual = math.distance(ray.RayOrigin, hit.Position);

            return math.abs(actual - distance) <= DistanceTolerance;
        }
    }
}
