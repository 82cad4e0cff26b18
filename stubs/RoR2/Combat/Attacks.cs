// Stand-in for the game's area attacks and target search: BlastAttack and BullseyeSearch.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;

        /// <summary>Runs through the On.RoR2.BlastAttack.Fire hook chain.</summary>
        public Result Fire()
        {
            // The game's Fire on a client sends the hits to the server; this stub always applies
            // damage locally.
            return On.RoR2.BlastAttack.CallFire(this, self => self.FireOrig());
        }

        private float Falloff(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.Linear:
                    return 1f - Mathf.Clamp01(distance / radius);
                case FalloffModel.SweetSpot:
                    return distance > radius * 0.5f ? 0.25f : 1f;
                default:
                    return 1f;
            }
        }

        private bool Allows(HealthComponent victim)
        {
            bool self = attacker && victim.gameObject == attacker;
            if (self && attackerFiltering == AttackerFiltering.NeverHitSelf) return false;
            if (attackerFiltering == AttackerFiltering.AlwaysHit || (self && attackerFiltering == AttackerFiltering.AlwaysHitSelf)) return true;
            return FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex);
        }

        /// <summary>One hit per health component inside the radius, on its hurtbox closest to the centre.</summary>
        private Result FireOrig()
        {
            var closest = new Dictionary<HealthComponent, HitPoint>();
            foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                if (!victim || !victim.alive || !Allows(victim)) continue;
                Vector3 point = collider.ClosestPoint(position);
                Vector3 offset = point - position;
                var hit = new HitPoint
                {
                    hurtBox = hurtBox,
                    hitPosition = point,
                    distanceSqr = offset.sqrMagnitude
                };
                if (!closest.TryGetValue(victim, out HitPoint known) || hit.distanceSqr < known.distanceSqr) closest[victim] = hit;
            }

            HitPoint[] hitPoints = closest.Values.OrderBy(hit => hit.distanceSqr).ToArray();
            foreach (HitPoint hit in hitPoints)
            {
                HealthComponent victim = hit.hurtBox.healthComponent;
                if (!victim || !victim.alive) continue;
                float falloff = Falloff(Mathf.Sqrt(hit.distanceSqr));
                Vector3 direction = (hit.hitPosition - position).sqrMagnitude > 0f ? (hit.hitPosition - position).normalized : Vector3.up;
                // Damage goes straight to TakeDamage; the game's blast also passes each hit to
                // GlobalEventManager's OnHitEnemy and OnHitAll, never called here, so no on-hit
                // item effects follow.
                victim.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = hit.hitPosition,
                    force = (direction * baseForce + bonusForce) * falloff,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex
                });
            }
            return new Result { hitCount = hitPoints.Length, hitPoints = hitPoints };
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode
        {
            None,
            Distance,
            Angle
        }

        private struct Candidate
        {
            public HurtBox hurtBox;
            public float distanceSqr;
            public float dot;
        }

        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        /// <summary>
        /// The game's search also has minDistanceFilter and minAngleFilter; this stub filters only
        /// by maximum distance and angle.
        /// </summary>
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        public QueryTriggerInteraction queryTriggerInteraction;

        private List<Candidate> candidates = new List<Candidate>();

        /// <summary>Every bullseye hurtbox in the world that passes the team, distance, angle and sight filters.</summary>
        public void RefreshCandidates()
        {
            candidates.Clear();
            Vector3 direction = searchDirection.sqrMagnitude > 0f ? searchDirection.normalized : Vector3.forward;
            float minDot = maxAngleFilter >= 180f ? -2f : Mathf.Cos(maxAngleFilter * Mathf.Deg2Rad);
            foreach (HurtBox hurtBox in Object.FindObjectsOfType<HurtBox>())
            {
                if (!hurtBox.isBullseye || !hurtBox.healthComponent || !teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 offset = hurtBox.transform.position - searchOrigin;
                float distanceSqr = offset.sqrMagnitude;
                if (distanceSqr > maxDistanceFilter * maxDistanceFilter) continue;
                float dot = distanceSqr > 0f ? Vector3.Dot(direction, offset / Mathf.Sqrt(distanceSqr)) : 1f;
                if (dot < minDot) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, hurtBox.transform.position, out RaycastHit _, LayerIndex.world.mask, queryTriggerInteraction)) continue;
                candidates.Add(new Candidate { hurtBox = hurtBox, distanceSqr = distanceSqr, dot = dot });
            }
            switch (sortMode)
            {
                case SortMode.Distance:
                    candidates = candidates.OrderBy(c => c.distanceSqr).ToList();
                    break;
                case SortMode.Angle:
                    candidates = candidates.OrderByDescending(c => c.dot).ToList();
                    break;
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => !c.hurtBox || (c.hurtBox.healthComponent && c.hurtBox.healthComponent.gameObject == gameObject));
        }

        public IEnumerable<HurtBox> GetResults()
        {
            return candidates.Select(c => c.hurtBox).ToList();
        }
    }
}
