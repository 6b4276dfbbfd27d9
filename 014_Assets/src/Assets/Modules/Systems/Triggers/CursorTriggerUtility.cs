/*
 * Decides which cursor rules fire for the entity under the player's ray. TryGetHover finds the hit
 * entity and its distance from the ray origin. CollectActive gathers that entity's rules for one
 * mode within that distance. Diff compares two gathered lists to pick the exit, stay and enter
 * rules.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using DORVILIN.Components;
using DORVILIN.Core.Components;

namespace DORVILIN.Systems
{
    public static class CursorTriggerUtility
    {
        public static bool TryGetHover(EntityManager manager, Entity player, CursorTriggerMode mode, out Entity target, out float distance)
        {
            target = Entity.Null;
            // Distance is written once both components and the victim checks pass, so it can be
            // non-zero even when no rule matches and false is returned.
            distance = 0;
            if (!manager.HasComponent<HitData>(player) || !manager.HasComponent<RayData>(player)) return false;
            var hit = manager.GetComponentData<HitData>(player);
            if (hit.Victim == Entity.Null || !manager.Exists(hit.Victim) || !manager.HasBuffer<CursorTriggerRule>(hit.Victim)) return false;
            distance = math.distance(manager.GetComponentData<RayData>(player).RayOrigin, hit.HitPoint);
            foreach (var rule in manager.GetBuffer<CursorTriggerRule>(hit.Victim, true))
            {
                if (rule.Mode != mode || distance > rule.Distance) continue;
                target = hit.Victim;
                return true;
            }
            return false;
        }

        public static void CollectActive(EntityManager manager, Entity target, CursorTriggerMode mode, float distance, List<(Entity, CursorTriggerRule)> into)
        {
            // Appends without clearing the list, so repeated calls into the same list accumulate
            // pairs.
            if (target == Entity.Null || !manager.Exists(target) || !manager.HasBuffer<CursorTriggerRule>(target)) return;
            foreach (var rule in manager.GetBuffer<CursorTriggerRule>(target, true))
                if (rule.Mode == mode && distance <= rule.Distance) into.Add((target, rule));
        }

        /// <summary>
        /// Exit fires for a pair that dropped out of current, Enter for a pair new to current, and
        /// Stay for every pair in current on each call.
        /// </summary>
        public static void Diff(List<(Entity, CursorTriggerRule)> previous, List<(Entity, CursorTriggerRule)> current, List<CursorTriggerRule> fire)
        {
            foreach (var p in previous)
                if (p.Item2.Event == ActionType.OnCursorExit && !Contains(current, p)) fire.Add(p.Item2);
            foreach (var c in current)
                if (c.Item2.Event == ActionType.OnCursorStay || (c.Item2.Event == ActionType.OnCursorEnter && !Contains(previous, c))) fire.Add(c.Item2);
        }

        private static bool Contains(List<(Entity, CursorTriggerRule)> list, (Entity, CursorTriggerRule) item)
        {
            // Matches on entity, event and mode only, ignoring distance and the other rule fields.
            foreach (var x in list) if (x.Item1 == item.Item1 && x.Item2.Event == item.Item2.Event && x.Item2.Mode == item.Item2.Mode) return true;
            return false;
        }
    }
}
