using System;
using KabutoMod.Forms;
using KabutoMod.Survivors.Kabuto.Bonds;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Kabuto's passive hooks: damage bonuses for his side, energy and
    /// sacrifice stacks, bite healing, gauge credit for kills and his stat
    /// changes.
    /// </summary>
    public static class Passive
    {
        /// <summary>
        /// Subscribes each time it is called, so it must run only once.
        /// </summary>
        public static void Init()
        {
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        /// <summary>Kabuto himself, if the body is his or one of his minions.</summary>
        public static CharacterBody Owner(CharacterBody body)
        {
            if (!body)
            {
                return null;
            }
            if (KabutoSurvivor.IsKabuto(body))
            {
                return body;
            }
            // Anything he has summoned counts for him.
            CharacterMaster master = body.master;
            CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            CharacterBody candidate = owner ? owner.GetBody() : null;
            // Only one level of ownership is followed. A minion of a minion resolves to null
            // unless its direct owner is Kabuto.
            return KabutoSurvivor.IsKabuto(candidate) ? candidate : null;
        }

        /// <summary>
        /// Kabuto's side besides himself: anything reanimated, or a decoy.
        /// </summary>
        public static bool IsSummon(CharacterBody body)
        {
            if (!body || KabutoSurvivor.IsKabuto(body))
            {
                return false;
            }
            // Kabuto himself never counts as a summon.
            return body.HasBuff(KabutoBuffs.reanimatedBuff) || Decoys.IsDecoy(body);
        }

        /// <summary>A hit dealt by something of his, including the traps.</summary>
        private static bool FromSummon(DamageInfo damageInfo, CharacterBody attacker)
        {
            if (IsSummon(attacker))
            {
                return true;
            }
            // Kabuto's own hits count only when tagged as trap damage.
            return KabutoDamage.Is(damageInfo, KabutoDamage.trap);
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            try
            {
                // Server only; on clients the damage stays as it came.
                if (NetworkServer.active
                    && damageInfo != null
                    && damageInfo.attacker
                    && self && self.alive && self.body)
                {
                    CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();

                    // A target he has marked takes more from his side's hits.
                    if (Command.Marked(self.body) && FromSummon(damageInfo, attacker))
                    {
                        // Applied before orig, so the raised damage is what is dealt.
                        damageInfo.damage *= 1f + KabutoStaticValues.markBonus;
                    }

                    // Each reanimated stack past the first adds a tenth.
                    if (attacker && attacker.HasBuff(KabutoBuffs.reanimatedBuff))
                    {
                        // One stack leaves damage unchanged, and three give 1.2. With a marked
                        // victim as well, the bonuses multiply: 1.2 × 1.2 = 1.44.
                        damageInfo.damage *= 1f + KabutoStaticValues.sacrificeDamage * (attacker.GetBuffCount(KabutoBuffs.reanimatedBuff) - 1);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Kabuto TakeDamageProcess: " + e);
            }
            // Outside the try, so the hit is always processed even when the bonuses throw.
            orig(self, damageInfo);
        }

        /// <summary>
        /// Energy for landing anything but damage over time while transformed,
        /// and healing from bites.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report?.damageInfo == null || !report.victimBody || report.damageDealt <= 0f)
            {
                return;
            }

            CharacterBody attacker = report.attackerBody;
            // Only Kabuto himself, not his summons, earns energy or bite healing, and hitting
            // himself earns nothing.
            if (!KabutoSurvivor.IsKabuto(attacker) || attacker == report.victimBody)
            {
                return;
            }

            // One 20-second energy stack per hit that is not damage over time and has a proc
            // coefficient above zero.
            if (SnakeForm.IsTransformed(attacker) && (report.damageInfo.damageType.damageType & DamageType.DoT) == 0 && report.damageInfo.procCoefficient > 0f)
            {
                attacker.AddTimedBuff(KabutoBuffs.energyBuff, KabutoStaticValues.energyLifetime);
            }

            // A tenth of the damage a bite deals comes back as healing.
            if (KabutoDamage.Is(report.damageInfo, KabutoDamage.bite) && attacker.healthComponent)
            {
                // Based on the damage actually dealt, so a bite dealing 200 heals 20.
                KabutoKizuna.BiteHeal(attacker, report.damageDealt * KabutoStaticValues.biteHeal);
            }
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null || !report.victimBody)
            {
                return;
            }

            // A sacrifice stack for every living Kabuto within thirty metres
            // of a death on another team.
            CharacterBody victim = report.victimBody;
            // Runs before the killer check, so stacks come from any death, whoever caused it.
            if (victim.teamComponent)
            {
                foreach (CharacterBody other in KabutoSurvivor.All())
                {
                    if (!other.healthComponent || !other.healthComponent.alive || other == victim ||
                        other.teamComponent.teamIndex == victim.teamComponent.teamIndex)
                    {
                        continue;
                    }
                    // Comparing squared distance against 900 avoids a square root.
                    if ((other.corePosition - victim.corePosition).sqrMagnitude <= KabutoStaticValues.sacrificeRange * KabutoStaticValues.sacrificeRange)
                    {
                        other.AddTimedBuff(KabutoBuffs.sacrificeBuff, KabutoStaticValues.sacrificeLifetime);
                        KabutoKizuna.OnSacrifice(other, victim);
                    }
                }
            }

            // A kill by one of his summons is credited to Kabuto.
            CharacterBody killer = Owner(report.attackerBody);
            if (!killer || killer == victim)
            {
                return;
            }

            // Kills fill the form gauge, more for elites and bosses.
            float worth = victim.isChampion || victim.isBoss ? KabutoStaticValues.gaugePerBossKill
                : victim.isElite ? KabutoStaticValues.gaugePerEliteKill
                : KabutoStaticValues.gaugePerKill;
            // Champions and bosses give 15, elites 5, anything else 2.
            FormGauge.Add(killer, worth);
        }

        /// <summary>Adds to the form gauge, on the server.</summary>
        public static void Jutsu(CharacterBody body, float amount)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            FormGauge.Add(body, amount);
        }

        /// <summary>
        /// Clears the sacrifice stacks and returns how many there were.
        /// </summary>
        public static int SpendSacrifices(CharacterBody body)
        {
            // On clients nothing is cleared and 0 is returned.
            if (!NetworkServer.active || !body)
            {
                return 0;
            }
            int count = body.GetBuffCount(KabutoBuffs.sacrificeBuff);
            if (count > 0)
            {
                // All timed stacks go at once; the count was read first.
                body.ClearTimedBuffs(KabutoBuffs.sacrificeBuff);
            }
            return count;
        }

        /// <summary>
        /// Clears the energy stacks and returns how many there were.
        /// </summary>
        public static int SpendEnergy(CharacterBody body)
        {
            // On clients nothing is cleared and 0 is returned.
            if (!NetworkServer.active || !body)
            {
                return 0;
            }
            int count = body.GetBuffCount(KabutoBuffs.energyBuff);
            if (count > 0)
            {
                body.ClearTimedBuffs(KabutoBuffs.energyBuff);
            }
            return count;
        }

        /// <summary>
        /// Roots, the guard rush's speed, petrification and the transformed
        /// shape's flat armour.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender)
            {
                return;
            }
            if (sender.HasBuff(KabutoBuffs.rootBuff))
            {
                args.moveSpeedRootCount++;
            }
            if (sender.HasBuff(KabutoBuffs.guardRushBuff))
            {
                // Adds 40% to the movement speed multiplier.
                args.moveSpeedMultAdd += KabutoStaticValues.guardSpeed;
            }
            if (sender.HasBuff(KabutoBuffs.petrifiedBuff))
            {
                args.moveSpeedRootCount++;
                // No jumps while petrified.
                args.jumpCountMult = 0;
            }
            if (SnakeForm.IsTransformed(sender))
            {
                // Flat 20 armour while transformed.
                args.armorAdd += KabutoStaticValues.formArmor;
            }
        }
    }
}
