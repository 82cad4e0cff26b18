/*
 * Plays a gesture, then at nestCastAt casts exactly once per instance. On the authority, the cast
 * picks a point: the feet of an enemy under the crosshair, else the aim point, snapped to the
 * ground. It marks that point with an effect and schedules nestBites delayed blasts through
 * Later.Do. Each bite runs from values captured at cast time, so bites still land after the state
 * has left; a bite is skipped if the attacker object is gone.
 */
using EntityStates;
using KabutoMod.Survivors.Kabuto.Components;
using Later = KabutoMod.Survivors.Kabuto.Components.Later;
using Targets = KabutoMod.Survivors.Kabuto.Components.Targets;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.SkillStates;
using RoR2;
using RoR2.Skills;
using R2API;
using UnityEngine;
using KabutoMod.Forms;
using KabutoMod.Modules;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    /// <summary>
    /// Snake form secondary: marks the ground under the crosshair, then bites that point
    /// four times in a row, the last bite throwing the victims up.
    /// </summary>
    public class SnakeNest : BaseSkillState, IFormState
    {
        /// <summary>
        /// Set at the cast on every client, so Cast never repeats and the interrupt priority drops
        /// everywhere.
        /// </summary>
        bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(1.5f, false);
            PlayAnimation("Gesture, Override", "SnakeNest",
                "ThrowBomb.playbackRate", KabutoStaticValues.nestDuration, 0f);
            Util.PlaySound(KabutoSounds.summon, gameObject);
            StormVoice.SayInTurn(gameObject, KabutoVoiceLines.Bite, "m2", true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!cast && fixedAge >= KabutoStaticValues.nestCastAt) Cast();
            if (isAuthority && fixedAge >= KabutoStaticValues.nestDuration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            //The gesture must not outlive an interrupted state
            if (fixedAge < KabutoStaticValues.nestDuration) PlayCrossfade("Gesture, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        void Cast()
        {
            // Set before the authority check so non-authority clients also stop retrying Cast each
            // frame.
            cast = true;
            if (!isAuthority) return;

            Ray ray = GetAimRay();
            HurtBox under = Targets.UnderCrosshair(gameObject, GetTeam(), ray, KabutoStaticValues.nestRange, 6f, true);

            Vector3 point = under
                ? under.healthComponent.body.footPosition
                : Targets.AimPoint(gameObject, ray, KabutoStaticValues.nestRange);
            //Snapped to the ground
            point = Targets.Ground(point, 10f);

            if (KabutoAssets.nestEffect)
                EffectManager.SpawnEffect(KabutoAssets.nestEffect,
                    new EffectData { origin = point, start = characterBody.corePosition }, true);

            // Copied into locals so the scheduled bites need nothing from this state, which may
            // have exited by then.
            GameObject attacker = gameObject;
            TeamIndex team = GetTeam();
            float damage = KabutoStaticValues.nestDamage * damageStat;
            // Rolled once, so every bite of one cast crits together or not at all.
            bool crit = RollCrit();
            for (int i = 0; i < KabutoStaticValues.nestBites; i++)
            {
                bool last = i == KabutoStaticValues.nestBites - 1;
                // Bite i fires nestFirstBite + i × nestBiteGap after the cast; only the final
                // index (nestBites - 1) gets last = true.
                Later.Do(KabutoStaticValues.nestFirstBite + i * KabutoStaticValues.nestBiteGap, () => Bite(attacker, team, point, damage, crit, last));
            }
        }

        static void Bite(GameObject attacker, TeamIndex team, Vector3 point, float damage, bool crit, bool last)
        {
            // A body destroyed between the cast and a delayed bite skips that bite.
            if (!attacker) return;
            BlastAttack blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point + Vector3.up * 0.8f,
                radius = KabutoStaticValues.nestRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage,
                //The early bites push; the last one pops the victim straight up instead
                baseForce = last ? 0f : 200f,
                bonusForce = last ? Vector3.up * 2200f : Vector3.zero,
                crit = crit,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                procCoefficient = 1f
            };
            DamageAPI.AddModdedDamageType(blast, KabutoDamage.bite);
            BlastAttack.Result result = blast.Fire();
            // One effect per bite at the first hit point, however many victims were hit.
            if (result.hitCount > 0 && KabutoAssets.biteHitEffect)
                EffectManager.SpawnEffect(KabutoAssets.biteHitEffect,
                    new EffectData { origin = result.hitPoints[0].hitPosition, scale = 1.4f }, true);
        }

        /// <summary>
        /// Before the cast only higher-priority states interrupt; after it anything may, since the
        /// bites are already scheduled.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => cast ? InterruptPriority.Any : InterruptPriority.Skill;
    }
}
