/*
 * Finds enemies for Kabuto's skills and points for aiming and placing summons. Enemy queries
 * either scan colliders in a sphere or run a BullseyeSearch over the enemy teams of a given team,
 * keep only living health components and return a hurtbox; the ray helpers find where an aim ray
 * or a downward probe meets geometry. Nothing is kept between calls.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Small shared helpers for working out who Kabuto is actually hitting.
    /// </summary>
    internal static class Targets
    {
        /// <summary>Any enemy alive inside a sphere, for close checks.</summary>
        public static bool EnemyNear(GameObject self, TeamIndex team, Vector3 point, float radius)
        {
            HealthComponent selfHealth = self ? self.GetComponent<HealthComponent>() : null;
            // Trigger colliders are included, and the first collider that passes every check ends
            // the search, so order does not matter.
            Collider[] colliders = Physics.OverlapSphere(point, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < colliders.Length; i++)
            {
                HurtBox box = colliders[i].GetComponent<HurtBox>();
                if (!box || !box.healthComponent) { continue; }
                if (!box.healthComponent.alive || box.healthComponent == selfHealth) { continue; }
                if (!FriendlyFireManager.ShouldDirectHitProceed(box.healthComponent, team)) { continue; }
                return true;
            }
            return false;
        }

        /// <summary>Enemy hurtbox closest to the aim ray's direction.</summary>
        public static HurtBox UnderCrosshair(GameObject self, TeamIndex team, Ray aim, float range, float angle, bool sight = true)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = sight,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            // The caller is removed after candidates are gathered; with the angle sort, the first
            // living result is the one closest to the aim direction, not the closest in distance.
            search.FilterOutGameObject(self);
            foreach (HurtBox box in search.GetResults())
            {
                if (box && box.healthComponent && box.healthComponent.alive && box.healthComponent.body)
                {
                    return box;
                }
            }
            return null;
        }

        /// <summary>One enemy hurtbox per living target inside a sphere, closest first.</summary>
        public static List<HurtBox> Near(TeamIndex team, Vector3 point, float radius, bool sight = false)
        {
            // A 180 degree angle limit with an upward direction makes this a plain sphere query,
            // so only the distance sort matters.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = sight,
                searchOrigin = point,
                searchDirection = Vector3.up,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = radius,
                maxAngleFilter = 180f
            };
            search.RefreshCandidates();

            List<HurtBox> results = new List<HurtBox>();
            HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
            foreach (HurtBox box in search.GetResults())
            {
                if (!box || !box.healthComponent || !box.healthComponent.alive) { continue; }
                // A body with several hurtboxes is listed once, by its closest hurtbox, since
                // results come sorted by distance and later ones fail the set add.
                if (!seen.Add(box.healthComponent)) { continue; }
                results.Add(box);
            }
            return results;
        }

        public static HurtBox Nearest(TeamIndex team, Vector3 point, float radius)
        {
            List<HurtBox> all = Near(team, point, radius);
            return all.Count > 0 ? all[0] : null;
        }

        /// <summary>Where the ray actually lands, or its end if it hits nothing.</summary>
        public static Vector3 AimPoint(GameObject self, Ray aim, float range)
        {
            // Both world and entity layers stop the ray, so an enemy in the way becomes the aim
            // point.
            if (Util.CharacterRaycast(self, aim, out RaycastHit hit, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return aim.GetPoint(range);
        }

        /// <summary>The ground below a point, so summons do not float.</summary>
        public static Vector3 Ground(Vector3 point, float depth = 8f)
        {
            // Starting 1.5 above and reaching depth plus 1.5, the default 8 finds ground up to 8
            // below the point; a miss returns the point unchanged.
            Vector3 start = point + Vector3.up * 1.5f;
            if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, depth + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return point;
        }

        public static TeamIndex TeamOf(CharacterBody body)
        {
            // A missing body or team component falls back to the player team.
            return body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
        }
    }
}
