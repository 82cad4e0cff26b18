/*
 * Plays a summoning gesture, sound and voice line on entry. Once castTime is reached it runs the
 * ground summon and adds jutsu gauge, on the server only, and at duration the authority returns to
 * the main state. The cast flag makes the summon fire once and also lowers the interrupt priority
 * after it has fired.
 */
using EntityStates;
using KabutoMod.Modules;
using RoR2;
using UnityEngine;
using Networking = UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    // The actual ground work lives in Components.EdoTensei.
    public class EdoTenseiCast : BaseSkillState
    {
        /// <summary>
        /// The summon fires 0.33 s in and the state ends 0.6 s in, which leaves 0.27 s of recovery
        /// after the cast.
        /// </summary>
        private const float duration = 0.6f, castTime = 0.33f;

        private bool cast;

        public override void OnEnter()
        {
            base.OnEnter();

            StartAimMode(1.5f, false);
            PlayAnimation("Gesture, Override", "EdoTensei", "ThrowBomb.playbackRate",
                KabutoAnimator.ClipLength("EdoTensei"));
            Util.PlaySound(KabutoSounds.summon, gameObject);
            StormVoice.Say(gameObject, KabutoVoiceLines.EdoTensei, 1f, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!cast && fixedAge >= castTime)
            {
                // This is set before the server check, so clients, which skip the summon, still
                // count the cast as done and switch priority with the server.
                cast = true;
                if (Networking.NetworkServer.active)
                {
                    Components.EdoTensei.Cast(characterBody);
                    Components.Passive.Jutsu(characterBody, KabutoStaticValues.gaugePerEdo);
                }
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // If he got out early, clear the gesture
            if (fixedAge < duration)
                PlayCrossfade("Gesture, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        /// <summary>
        /// Until the summon fires, ordinary skills cannot cancel the state because it asks for
        /// PrioritySkill. After that it drops to Skill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
            => cast ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
    }
}
