using EntityStates;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using Targets = KabutoMod.Survivors.Kabuto.Components.Targets;
using R2API;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using KabutoMod.Forms;
using KabutoMod.Modules;
using SoundEvents = KabutoMod.Survivors.Kabuto.KabutoSounds;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    internal static class SkillCancel
    {
        //Whether any skill key asks for a skill that could start now
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            if (!skills || !inputs) return false;
            return Wants(skills.primary, inputs.skill1, heldCounts) || Wants(skills.secondary, inputs.skill2, heldCounts)
                || Wants(skills.utility, inputs.skill3, heldCounts) || Wants(skills.special, inputs.skill4, heldCounts);
        }

        static bool Wants(GenericSkill skill, InputBankTest.ButtonState button, bool heldCounts)
        {
            if (!skill || !button.down) return false;
            //A claimed press only counts as a hold, and never for key-press skills
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts)) return false;
            return skill.IsReady();
        }

        //Drops whatever the weapon machine is doing
        public static void CancelCombo(GameObject body)
        {
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body, "Weapon");
            if (weapon && !weapon.IsInMainState()) weapon.SetState(new Idle());
        }
    }

    /// <summary>
    /// Turns into the other form: the body is held nearly still, the form is shown at the burst
    /// and on the server FormController.ServerEnter takes over. Briefly invincible meanwhile.
    /// </summary>
    public class SnakeEnter : BaseState
    {
        const float burstTime = 0.3f;

        bool burst;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "Transform",
                "Roll.playbackRate", KabutoAnimator.ClipLength("Transform"), 0.05f);
            Util.PlaySound(SoundEvents.transform, gameObject);
            StormVoice.Say(gameObject, KabutoVoiceLines.Transform, 1f, true);
            // 0.9 s of invincibility outlasts the 0.6 s state.
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, burstTime + 0.6f);
            //Shedding a combo in progress
            if (isAuthority) SkillCancel.CancelCombo(gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                Vector3 velocity = characterMotor.velocity;
                // Horizontal drift halves every tick and the fall is capped at 3, which holds the
                // body nearly in place.
                characterMotor.velocity = new Vector3(velocity.x * 0.5f, Mathf.Max(velocity.y, -3f), velocity.z * 0.5f);
            }

            // Runs on every client, so each shows the form. Only the server enters it and spawns
            // the effect.
            if (!burst && fixedAge >= burstTime)
            {
                burst = true;
                FormController.ShowNow(gameObject, true);
                if (NetworkServer.active)
                {
                    FormController.ServerEnter(characterBody);
                    if (KabutoAssets.transformEffect)
                        EffectManager.SpawnEffect(KabutoAssets.transformEffect,
                            new EffectData { origin = characterBody.corePosition, scale = 2f }, true);
                }
            }
            if (isAuthority && fixedAge >= KabutoStaticValues.enterDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            //Uninterruptible until the burst, or the form never lands
            return burst ? InterruptPriority.Any : InterruptPriority.Death;
        }
    }

    /// <summary>
    /// Shows the character again and hands control back. A minimum age keeps the button from
    /// bouncing - a tap of the same skill key should not flip straight back.
    /// </summary>
    public class SnakeRevert : BaseState
    {
        const float minimumAge = 0.15f;

        public override void OnEnter()
        {
            base.OnEnter();
            FormController.ShowNow(gameObject, false);
            if (NetworkServer.active) FormController.ServerExit(characterBody);
            //Releases the full-body layer
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.1f);
            Util.PlaySound(SoundEvents.paper, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            // Leaves at 0.35 s in any case, or from 0.15 s once any ready skill is asked for.
            if (fixedAge >= KabutoStaticValues.exitDuration || fixedAge >= minimumAge
                && SkillCancel.Requested(skillLocator, inputBank, true))
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before 0.15 s only priority skills can cut in.
            return fixedAge < minimumAge ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }

    /// <summary>
    /// Snake form primary: picks the ground or the air blow for the current step.
    /// </summary>
    public class SnakePrimary : BaseSkillState, RoR2.Skills.SteppedSkillDef.IStepSetter, IFormState
    {
        public int step;

        public void SetStep(int i) => step = i;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority) return;
            // With no motor the blow counts as grounded. Only the authority picks the next state.
            bool grounded = !characterMotor || characterMotor.isGrounded;
            outer.SetNextState(grounded ? new SnakeStrike { step = step } : new SnakeAirStrike { step = step });
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    /// <summary>
    /// A blow: shortly before each hit time a whip lashes toward a target, and at the hit time
    /// a blast bites where it landed.
    /// </summary>
    public abstract class SnakeBlow : BaseSkillState, IFormState
    {
        public int step;

        protected float duration;
        protected float[] hitTimes;
        protected float damage;
        protected bool biting;

        protected abstract string State { get; }

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(2f, false);
            PlayCrossfade("FullBody, Override", State, "Roll.playbackRate",
                duration, 0.05f);
            StormVoice.Say(gameObject, KabutoVoiceLines.Strike, biting ? 1f : 0.4f, biting);
        }

        //What each whip chased and where it landed
        readonly List<HurtBox> chased = new List<HurtBox>();
        readonly List<Vector3> bites = new List<Vector3>();

        private int hitsDone;
        private int whipsOut;
        private bool swung;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The blow sound plays once, at the first whip.
            if (!swung && hitTimes.Length > 0 && fixedAge >= hitTimes[0] * duration - KabutoStaticValues.whipTime)
            {
                swung = true;
                Util.PlaySound(biting ? SoundEvents.blowBig : SoundEvents.blow, gameObject);
            }
            // Whips go out 0.12 s before each hit. Hit times are fractions of duration: with
            // duration 0.5 and a hit at 0.4, the whip fires at 0.08 s and the hit at 0.2 s. The
            // loops catch up on several entries in one tick.
            while (whipsOut < hitTimes.Length && fixedAge >= hitTimes[whipsOut] * duration - KabutoStaticValues.whipTime)
                Whip(whipsOut++);
            while (hitsDone < hitTimes.Length && fixedAge >= hitTimes[hitsDone] * duration)
                Hit(hitsDone++);
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        //Aim direction flattened: the aim also carries its pitch, which would cast at the ground
        Vector3 Forward()
        {
            Vector3 look = GetAimRay().direction;
            look.y = 0f;
            // Aiming straight up or down leaves nothing flat, so the body's own forward is used.
            return look.sqrMagnitude > 0.001f ? look.normalized : transform.forward;
        }

        //The enemy under the crosshair, else the best one ahead by angle and distance.
        HurtBox PickTarget()
        {
            Ray ray = GetAimRay();
            HurtBox target = Targets.UnderCrosshair(gameObject, GetTeam(), ray, KabutoStaticValues.whipRange, KabutoStaticValues.whipCrosshairAngle, true);
            if (target) return target;

            Vector3 forward = Forward();
            float bestScore = float.MaxValue;
            foreach (HurtBox box in Targets.Near(GetTeam(), characterBody.corePosition, KabutoStaticValues.whipRange, true))
            {
                Vector3 to = box.transform.position - characterBody.corePosition;
                to.y = 0f;
                float angle = to.sqrMagnitude > 0.01f ? Vector3.Angle(forward, to) : 0f;
                if (angle > KabutoStaticValues.whipCone) continue;
                // Lower scores win. Example: a target 10° off at 12 m scores 34 and beats one 30°
                // off at 4 m, which scores 38.
                float score = angle + to.magnitude * 2f;
                if (score < bestScore) { bestScore = score; target = box; }
            }
            return target;
        }

        //Visual only - no damage: the hit happens at the bite itself
        void Whip(int index)
        {
            if (!isAuthority) return;
            HurtBox target = PickTarget();
            Vector3 point = target ? target.transform.position : Targets.AimPoint(gameObject, GetAimRay(), KabutoStaticValues.whipRange);
            Vector3 offset = point - characterBody.corePosition;
            //Never lashes under the body
            if (!target && offset.magnitude < 3f)
            {
                Vector3 direction = offset.sqrMagnitude > 0.01f ? offset.normalized : Forward();
                point = characterBody.corePosition + direction * 3f;
            }

            // The chase target is added even when it is null, so chased and bites stay indexed
            // alike.
            chased.Add(target);
            bites.Add(point);
            //The two heads alternate per whip
            Transform head = FindModelChild((step + index) % 2 == 0 ? "SnakeHead" : "SnakeHead2");
            Vector3 whipOrigin = head ? head.position : characterBody.corePosition + Vector3.up * 0.5f;

            if (KabutoAssets.whipEffect)
                EffectManager.SpawnEffect(KabutoAssets.whipEffect,
                    new EffectData { origin = point, start = whipOrigin, scale = biting ? 0.42f : 0.34f }, true);
        }

        void Hit(int index)
        {
            // Only the authority whips, so on other clients bites stays empty and nothing is
            // fired.
            if (!isAuthority || index >= bites.Count) return;
            //Follows what the whip chased, while that is still a live enemy nearby
            Vector3 point = bites[index];
            HurtBox chaseTarget = chased.Count > index ? chased[index] : null;
            if (chaseTarget && chaseTarget.healthComponent && chaseTarget.healthComponent.alive
                && (chaseTarget.transform.position - characterBody.corePosition).sqrMagnitude <= 576f)
                point = chaseTarget.transform.position;
            BlastAttack blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = KabutoStaticValues.whipRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage * damageStat,
                baseForce = 200f,
                crit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary),
                procCoefficient = 1f
            };
            DamageAPI.AddModdedDamageType(blast, KabutoDamage.bite);
            BlastAttack.Result result = blast.Fire();
            if (result.hitCount > 0 && KabutoAssets.biteHitEffect)
                EffectManager.SpawnEffect(KabutoAssets.biteHitEffect,
                    new EffectData { origin = result.hitPoints[0].hitPosition, scale = 1f }, true);
        }

        public override InterruptPriority GetMinimumInterruptPriority() =>
            hitsDone >= hitTimes.Length && fixedAge >= duration * 0.8f
                ? InterruptPriority.Any : InterruptPriority.Skill;
    }

    /// <summary>
    /// The ground chain: the first two steps hit once, the third bites three times.
    /// </summary>
    public class SnakeStrike : SnakeBlow
    {
        protected override string State => KabutoAnimator.StrikeStates[step % KabutoAnimator.StrikeStates.Length];

        public override void OnEnter()
        {
            int index = step % KabutoStaticValues.strikeDamage.Length;
            duration = KabutoStaticValues.strikeDuration[index] / characterBody.attackSpeed;
            damage = KabutoStaticValues.strikeDamage[index];
            biting = index == 2;
            hitTimes = biting
                ? new[] { 0.2f, 0.32f, 0.44f }
                : index == 1 ? new[] { 0.45f }
                : new[] { 0.4f };
            base.OnEnter();
        }
    }

    /// <summary>
    /// The midair blow: one hit through the same step machine as the ground chain.
    /// </summary>
    public class SnakeAirStrike : SnakeBlow
    {
        protected override string State => KabutoAnimator.AirStrikeStates[step % KabutoAnimator.AirStrikeStates.Length];

        public override void OnEnter()
        {
            // Damage and timing are the same at every step; the step only picks the animation.
            duration = KabutoStaticValues.airStrikeDuration / characterBody.attackSpeed;
            damage = KabutoStaticValues.airStrikeDamage;
            hitTimes = new[] { 0.4f };
            base.OnEnter();
        }
    }
}
