/*
 * Two skill states for the thrown attacks: SnakeDarts is the stepped primary and ThrowHiddenSnake
 * is the trap throw. Each plays the throw animation and arm pose on entry, releases once when
 * fixedAge passes its release time, and on the authority returns to the main state after its full
 * duration. Sound plays on every instance, but only the authority spawns projectiles. They start
 * from a hand muzzle when the model's ChildLocator has one, and from the aim ray's origin
 * otherwise.
 */
using EntityStates;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    // Snakes of Command: each step throws one dart, aimed at the target under
    // the crosshair or at the aim point
    public class SnakeDarts : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set by the stepped skill def through SetStep and sent to clients as a single byte by
        /// OnSerialize; with four steps it stays in 0 to 3.
        /// </summary>
        public int step;
        float duration;
        float fireTime;
        bool fired = false;
        bool leftHand;

        public void SetStep(int i) => step = i;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens the whole throw, and the release lands at the same share of
            // it. For example, at attack speed 2 both duration and fireTime are halved.
            duration = KabutoStaticValues.dartDuration / attackSpeedStat;
            fireTime = duration * KabutoAnimator.throwReleaseShare;
            StartAimMode(2f);
            // Even steps throw from MuzzleLeft and odd steps from Muzzle, so the four-step cycle
            // alternates hands.
            leftHand = step % 2 == 0;
            KabutoAnimator.PlayThrow(GetModelAnimator(), step, duration, attackSpeedStat);
            ThrowPose throwPose = ThrowPose.Of(GetModelTransform());
            if (throwPose) throwPose.Throw(duration);      // the arm winds back through each throw
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // fired limits the release to one per state, even though FixedUpdate keeps running
            // until the exit.
            if (!fired && fixedAge >= fireTime) Fire();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        void Fire()
        {
            fired = true;
            Util.PlaySound(KabutoSounds.throwSnake, gameObject);
            Modules.StormVoice.Say(gameObject, KabutoVoiceLines.Attack, 0.2f, false);
            // The sound and voice line play on every instance; the projectile comes only from the
            // authority, and not at all if the dart prefab failed to load.
            if (!isAuthority || !KabutoAssets.dartProjectile) return;

            Ray ray = GetAimRay();
            Vector3 origin = ray.origin;
            ChildLocator cl = GetModelChildLocator();
            Transform muzzle = cl ? cl.FindChild(leftHand ? "MuzzleLeft" : "Muzzle") : null;
            if (muzzle) origin = muzzle.position;

            // A target under the crosshair within dartRange wins; otherwise the dart heads for the
            // aim point. The direction is measured from the muzzle rather than the camera, so the
            // dart converges on what the crosshair shows.
            HurtBox crosshair = Targets.UnderCrosshair(gameObject, GetTeam(), ray, KabutoStaticValues.dartRange, KabutoStaticValues.dartAssist, true);
            Vector3 to = (crosshair ? crosshair.transform.position : Targets.AimPoint(gameObject, ray, KabutoStaticValues.dartRange)) - origin;
            // Falls back to the plain aim direction when the target is closer than 0.5 m (0.25
            // squared) or lies behind the aim direction. Either case would otherwise give a
            // near-zero or backward throw.
            if (to.sqrMagnitude < 0.25f || Vector3.Dot(to, ray.direction) <= 0f) to = ray.direction;

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = KabutoAssets.dartProjectile,
                position         = origin,
                rotation         = Util.QuaternionSafeLookRotation(to.normalized),
                owner            = gameObject,
                damage           = KabutoStaticValues.dartDamage * damageStat,
                force            = 400f,
                crit             = RollCrit()
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The step is the only field this state adds to the sync.
            writer.Write((byte)step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadByte();
        }
    }

    // Hidden Snakes: throws a trap projectile toward the aim point
    public class ThrowHiddenSnake : BaseSkillState
    {
        bool thrown = false;
        bool leftHand;

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(1f);
            // This throw always uses the left hand and step 0 of the animation at speed 1, so
            // attack speed does not change its timing.
            leftHand = true;
            KabutoAnimator.PlayThrow(GetModelAnimator(), 0, KabutoStaticValues.trapThrowDuration, 1f);
            ThrowPose throwPose = ThrowPose.Of(GetModelTransform());
            if (throwPose) throwPose.Throw(KabutoStaticValues.trapThrowDuration);         // the arm winds back through each throw
            Modules.StormVoice.Say(gameObject, KabutoVoiceLines.Attack, 0.5f, false);
            // The gauge grant runs only on the server, once per cast at entry, so it is given even
            // if the state is interrupted before the throw.
            if (NetworkServer.active) Components.Passive.Jutsu(characterBody, KabutoStaticValues.gaugePerTrap);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // thrown limits the release to one per state, as fired does for the darts.
            if (!thrown && fixedAge >= KabutoStaticValues.trapThrowAt) Throw();
            if (isAuthority && fixedAge >= KabutoStaticValues.trapThrowDuration) outer.SetNextStateToMain();
        }

        void Throw()
        {
            thrown = true;
            Util.PlaySound(KabutoSounds.leap, gameObject);
            if (!isAuthority || !KabutoAssets.trapProjectile) return;

            Ray ray = GetAimRay();
            Vector3 origin = ray.origin;
            ChildLocator cl = GetModelChildLocator();
            Transform muzzle = cl ? cl.FindChild(leftHand ? "MuzzleLeft" : "Muzzle") : null;
            if (muzzle) origin = muzzle.position;

            Vector3 to = Targets.AimPoint(gameObject, ray, KabutoStaticValues.trapAimRange) - origin;
            // Same fallback as the darts, but it stands in a point 5 m along the aim, so the arc
            // maths below has a real distance to work with.
            if (to.sqrMagnitude < 0.25f || Vector3.Dot(to, ray.direction) <= 0f) to = ray.direction * 5f;

            // a ballistic arc that lands on the aim point, flight time set by a 60 m/s pace
            float time = to.magnitude / KabutoStaticValues.trapThrowSpeed;
            // Solving to = v·t + ½·g·t² for v gives this. For example, a point 30 m away at 60 m/s
            // gives t = 0.5 s, so v is to / 0.5 (60 m/s toward it) plus about 2.45 m/s upward
            // under Unity's default gravity of 9.81.
            Vector3 velocity = to / time - 0.5f * Physics.gravity * time;

            // speedOverride carries the computed speed, because the rotation only gives the
            // direction. The trap carries no damage, force or crit of its own.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = KabutoAssets.trapProjectile,
                position         = origin,
                rotation         = Util.QuaternionSafeLookRotation(velocity.normalized),
                speedOverride    = velocity.magnitude,
                owner            = gameObject,
                damage           = 0f,
                force            = 0f,
                crit             = false
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
