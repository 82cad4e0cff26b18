// Stand-in for the bonds library KizunaMod: the kit of small helpers the bonds are written with.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaKit
    {
        // Gate key -> the time it opens again.
        private static readonly Dictionary<(int, int, string), float> gates = new Dictionary<(int, int, string), float>();

        public static bool Alive(CharacterBody body)
        {
            return body && body.healthComponent && body.healthComponent.alive;
        }

        // A cooldown gate keyed by body, other and key: true (and closed for `gap` seconds) when open.
        public static bool Ready(Object body, Object other, string key, float gap)
        {
            float now = Time.time;
            var id = (body ? body.GetInstanceID() : 0, other ? other.GetInstanceID() : 0, key);
            if (gates.TryGetValue(id, out float open) && now < open) return false;
            if (gates.Count > 512)
            {
                var spent = new List<(int, int, string)>();
                foreach (var gate in gates)
                    if (gate.Value <= now) spent.Add(gate.Key);
                foreach (var gate in spent) gates.Remove(gate);
            }
            gates[id] = now + gap;
            return true;
        }

        // Living partners of that character within range of the point, nearest first.
        public static List<CharacterBody> PartnersNear(CharacterBody body, string character, Vector3 point, float range)
        {
            List<CharacterBody> near = Kizuna.Partners(body, character);
            near.RemoveAll(partner => (partner.corePosition - point).sqrMagnitude > range * range);
            near.Sort((a, b) => (a.corePosition - point).sqrMagnitude.CompareTo((b.corePosition - point).sqrMagnitude));
            return near;
        }

        public static CharacterBody PartnerNear(CharacterBody body, string character, Vector3 point, float range)
        {
            List<CharacterBody> near = PartnersNear(body, character, point, range);
            return near.Count > 0 ? near[0] : null;
        }

        // Living bodies of other teams within the radius of the point, nearest first.
        public static List<CharacterBody> Enemies(CharacterBody body, Vector3 point, float radius)
        {
            var found = new List<CharacterBody>();
            TeamIndex team = Kizuna.TeamOf(body);
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
                if (other && other != body && Kizuna.TeamOf(other) != team && Alive(other) &&
                    (other.corePosition - point).sqrMagnitude <= radius * radius)
                    found.Add(other);
            found.Sort((a, b) => (a.corePosition - point).sqrMagnitude.CompareTo((b.corePosition - point).sqrMagnitude));
            return found;
        }

        // Heals a fraction of the body's full health; returns what was healed.
        public static float Heal(CharacterBody body, float fraction, bool nonRegen)
        {
            if (!Alive(body) || fraction <= 0f) return 0f;
            HealthComponent health = body.healthComponent;
            return health.Heal(health.fullHealth * fraction, default(ProcChainMask), nonRegen);
        }

        // Takes that many seconds off the cooldown of the body's skill in that slot.
        public static void Recharge(CharacterBody body, SkillSlot slot, float seconds)
        {
            GenericSkill skill = body && body.skillLocator ? body.skillLocator.GetSkill(slot) : null;
            if (skill && seconds > 0f) skill.RunRecharge(seconds);
        }

        // A hit from a bond: the attacker's damage times the coefficient, marked as an echo so it
        // sets off no further bond.
        public static DamageInfo Strike(CharacterBody attacker, CharacterBody victim, float coefficient,
            Vector3 force = default(Vector3), DamageType damageType = DamageType.Generic, float procCoefficient = 1f)
        {
            if (!attacker || !Alive(victim)) return null;
            var info = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = attacker.damage * coefficient,
                crit = attacker.RollCrit(),
                position = victim.corePosition,
                force = force,
                procCoefficient = procCoefficient,
                damageType = damageType,
                damageColorIndex = DamageColorIndex.Default
            };
            KizunaMarks.Add(info, KizunaMarks.echo);
            victim.healthComponent.TakeDamage(info);
            return info;
        }

        // A blast from a bond at the point, hitting the attacker's enemies; its hits are echoes.
        public static BlastAttack.Result Blast(CharacterBody attacker, Vector3 position, float radius, float coefficient, Vector3 force)
        {
            if (!attacker) return default(BlastAttack.Result);
            var blast = new BlastAttack
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                teamIndex = Kizuna.TeamOf(attacker),
                position = position,
                radius = radius,
                baseDamage = attacker.damage * coefficient,
                baseForce = 0f,
                bonusForce = force,
                crit = attacker.RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = DamageType.Generic,
                damageColorIndex = DamageColorIndex.Default
            };
            KizunaMarks.Add(blast, KizunaMarks.echo);
            return blast.Fire();
        }

        public static bool IsEcho(DamageInfo damage)
        {
            return KizunaMarks.Has(damage, KizunaMarks.echo);
        }

        // A tick of damage over time.
        public static bool IsDot(DamageInfo damage)
        {
            return damage != null && (damage.dotIndex != DotController.DotIndex.None ||
                (damage.damageType.damageType & DamageType.DoT) != 0);
        }

        // Whether the hit came from that kind of move (primary, secondary, utility, special...).
        public static bool From(DamageInfo damage, DamageSource source)
        {
            return damage != null && (damage.damageType.damageSource & source) != 0;
        }
    }
}
