/*
 * Summons guard decoys beside the character and glides him along his clamped aim direction. On
 * entry it plays the seal animation and effects, and on the server it adds gauge, a speed buff and
 * brief invincibility. At summonTime the server places the guards and a smoke trail is attached to
 * the body. For the next guardDashTime the authority adds root motion each tick. The trail is
 * detached when the glide ends or the state exits, and the authority returns to the main state at
 * duration.
 */
using EntityStates;
using KabutoMod.Modules;
using RoR2;
using UnityEngine;
using Networking = UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    public class SummonGuards : BaseSkillState
    {
        private const float summonTime = 0.15f, duration = 0.5f;
        /// <summary>
        /// At 36.67 m/s the glide covers about 0.73 m per tick when fixedDeltaTime is 0.02.
        /// </summary>
        private const float glideSpeed = 36.666664f;

        private bool summoned;
        private bool smoking;
        private GameObject trail;
        private Vector3 away;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("FullBody, Override", "GuardSeal", "Roll.playbackRate", KabutoAnimator.ClipLength("GuardSeal"));
            Util.PlaySound(KabutoSounds.summon, gameObject);
            StormVoice.Say(gameObject, KabutoVoiceLines.Summon, 1f, true);

            Vector3 raw = inputBank ? inputBank.aimDirection : transform.forward;
            raw.y = 0f;
            away = raw.sqrMagnitude > 0.001f ? raw.normalized : transform.forward;
            Vector3 move = inputBank ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;
            away = move.sqrMagnitude > 0.1f ? move.normalized : -away;

            if (Networking.NetworkServer.active)
            {
                Components.Passive.Jutsu(characterBody, KabutoStaticValues.gaugePerGuards);
                characterBody.AddTimedBuff(KabutoBuffs.guardRushBuff, KabutoStaticValues.guardSpeedDuration);
                // The invincibility lasts 1.45 s, outlasting the 0.5 s state.
                characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 1.45f);
            }
            if (KabutoAssets.smokePuffEffect)
                RoR2.EffectManager.SpawnEffect(KabutoAssets.smokePuffEffect,
                    new RoR2.EffectData { origin = characterBody.corePosition, scale = 1.4f }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!summoned && fixedAge >= summonTime) Summon();

            if (!smoking && fixedAge >= summonTime)
            {
                smoking = true;
                if (KabutoAssets.smokeTrailPrefab)
                {
                    // Parented to the body so it follows the glide
                    trail = Object.Instantiate(KabutoAssets.smokeTrailPrefab,
                        characterBody.corePosition, Quaternion.identity);
                    // Passing true keeps the trail where it spawned while it follows the body.
                    trail.transform.SetParent(characterBody.transform, true);
                }
            }
            // The trail stops when the glide window closes, even though the state runs on until
            // duration.
            if (trail && fixedAge >= summonTime + KabutoStaticValues.guardDashTime) StopTrail();

            // Glide along the aim direction for a short window after the summon
            if (isAuthority && characterMotor && fixedAge >= summonTime && fixedAge < summonTime + KabutoStaticValues.guardDashTime)
            {
                // Aim is re-read every tick, so he can steer during the glide.
                away = Along();
                characterMotor.rootMotion += away * glideSpeed * Time.fixedDeltaTime;
                // Only downward speed is kept, so the glide's horizontal movement comes from root
                // motion alone.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        // The aim direction with its pitch clamped
        private Vector3 Along()
        {
            Vector3 aim = inputBank ? inputBank.aimDirection : transform.forward;
            // Example: an aim of (0, 0.8, 0.6) becomes (0, 0.35, 0.6), which normalizes to about
            // (0, 0.50, 0.86).
            aim.y = Mathf.Clamp(aim.y, -0.3f, 0.35f);
            return aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward;
        }

        private void StopTrail()
        {
            if (!trail) return;
            // Emission stops, but existing particles can play out during the 1.5 s before the
            // trail is destroyed.
            foreach (var particles in trail.GetComponentsInChildren<ParticleSystem>())
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            // Detach it first, or it keeps following him
            trail.transform.SetParent(null, true);
            Object.Destroy(trail, 1.5f);
            // Clearing the field makes later calls, including the one from OnExit, return early,
            // so the closing puff spawns only once.
            trail = null;

            if (KabutoAssets.smokePuffEffect)
                RoR2.EffectManager.SpawnEffect(KabutoAssets.smokePuffEffect,
                    new RoR2.EffectData { origin = characterBody.corePosition, scale = 1f }, false);
        }

        public override void OnExit()
        {
            StopTrail();
            base.OnExit();
        }

        private void Summon()
        {
            // The flag is set before the server check so clients do not retry the summon every
            // tick.
            summoned = true;
            if (!Networking.NetworkServer.active) return;

            Vector3 aim = inputBank ? inputBank.aimDirection : transform.forward;
            aim.y = 0f;
            aim = aim.sqrMagnitude > 0.001f ? aim.normalized : transform.forward;
            // side points to his right.
            Vector3 side = Vector3.Cross(Vector3.up, aim);

            float span = 1.8f;
            for (int i = 0; i < KabutoStaticValues.guardCount; i++)
            {
                // Even indices go right and odd ones go left, each 1.8 m out and 0.8 m ahead. Each
                // spot is passed to Targets.Ground with 8 and lifted 0.1 m.
                float sign = i % 2 == 0 ? 1f : -1f;
                Vector3 feet = Components.Targets.Ground(
                    characterBody.footPosition + side * sign * span + aim * 0.8f, 8f) + Vector3.up * 0.1f;
                Components.Decoys.Summon(Components.Decoys.GuardMaster(i), characterBody, feet,
                    Quaternion.LookRotation(aim));
            }
        }

        /// <summary>
        /// Any Skill-level state can interrupt this one at any point.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
