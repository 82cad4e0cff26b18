/*
 * Animates spawned effects and keeps small per-body states for the survivor's skills. CoffinRise
 * and SnakeStrikeLook each read their EffectComponent's EffectData once, on their first Update,
 * and then move purely by their own elapsed age. BuriedSnake turns a thrown projectile into a
 * planted trap once it sticks. On the server it keeps a per-owner list capped at trapMax and
 * strikes nearby enemies: a strike effect (which SnakeStrikeLook animates) plays first, then a
 * delayed blast hits and roots the target. LaunchFlight, AirChain and KabutoCast are added to a
 * body on demand and hold fall-damage grace, the one-air-attack flag and a stored direction.
 */
using KabutoMod.Survivors.Kabuto.Bonds;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace KabutoMod.Survivors.Kabuto.Components {
    // A coffin coming up out of the ground: it starts sunk by its own height and pushes up over
    // riseTime, then its lid swings open. It sinks back under on its own once opened, or when
    // Sink is called.
    public class CoffinRise : MonoBehaviour {
        /// <summary>
        /// Seconds for the rise ease to go from 0 to 1.
        /// </summary>
        public float riseTime = KabutoStaticValues.coffinRiseTime;
        /// <summary>
        /// When true the lid swings open and the coffin sinks by itself at age 1.55 s. When false
        /// it stays up until Sink is called.
        /// </summary>
        public bool opens = true;
        /// <summary>
        /// Age in seconds at which sinking starts. A negative value means no sink has been asked
        /// for.
        /// </summary>
        public float sinkAt = -1f;
        private Transform hinge;
        private Vector3 ground;
        /// <summary>
        /// Starting depth below ground. It is replaced on the first Update when the Body mesh can
        /// be found.
        /// </summary>
        private float depth = 2.3f;
        private bool placed = false;
        private float age = 0f;
        private const float sinkTime = 0.6f;

        // Sink the coffin back under -- a soul reanimated its host.
        public void Sink() {
            // Takes the earlier of an already scheduled sink and the current age, so a second call
            // can bring the sink forward but never delay it. On a first call sinkAt is -1, which
            // maps to float.MaxValue, so the result is simply age.
            sinkAt = Mathf.Min(sinkAt < 0f ? float.MaxValue : sinkAt, age);
        }

        private void Update() {
            if (!placed) {
                // Placement happens once: the effect's origin and rotation are copied in, and that
                // position becomes the fixed ground point for all later motion.
                EffectComponent effect = GetComponent<EffectComponent>();
                if (effect && effect.effectData != null) {
                    transform.position = effect.effectData.origin;
                    transform.rotation = effect.effectData.rotation;
                }
                ground = transform.position;
                hinge = transform.Find("LidHinge");
                MeshFilter body = transform.Find("Body") ? transform.Find("Body").GetComponent<MeshFilter>() : null;
                // Depth is the mesh's top in local space times the world y-scale, plus a 0.35
                // margin. For example, a bounds max.y of 2 at scale 1 gives 2.35, enough to hide
                // the whole body.
                if (body && body.sharedMesh) depth = body.sharedMesh.bounds.max.y * transform.lossyScale.y + 0.35f;
                placed = true;
            }
            age += Time.deltaTime;
            float ease = Smooth(age / riseTime);
            // An explicit sinkAt wins. Otherwise an opening coffin starts sinking at 1.55 s and
            // one that does not open never sinks.
            float sinkStart = sinkAt >= 0f ? sinkAt : (opens ? 1.55f : float.MaxValue);
            // Before sinkStart the argument is negative and Smooth clamps it to 0. It reaches 1
            // sinkTime (0.6 s) later.
            float sink = Smooth((age - sinkStart) / sinkTime);
            // Offset below ground is depth × (1 − ease + sink). At age 0 that is the full depth;
            // after the rise it is 0 (at ground); as sink reaches 1 it returns to the full depth.
            transform.position = ground + Vector3.down * depth * (1f - ease + sink);
            // Self-destruction happens only when sinkAt was set and the sink finished 0.1 s ago,
            // and only on an object without an EffectComponent. The automatic sink of an opening
            // coffin does not set sinkAt.
            if (sinkAt >= 0f && age > sinkAt + sinkTime + 0.1f && !GetComponent<EffectComponent>()) {
                Destroy(gameObject);
            }
            if (hinge && opens) {
                // The lid eases open over 0.3 s starting at coffinOpenTime, turning up to 95
                // degrees about the hinge's local x axis.
                float lift = Smooth((age - KabutoStaticValues.coffinOpenTime) / 0.3f);
                hinge.localRotation = Quaternion.Euler(95f * lift, 0f, 0f);
            }
        }

        /// <summary>
        /// Smoothstep, 3t² − 2t³ on a clamped t: Smooth(0.25) = 0.15625, Smooth(0.5) = 0.5, and any
        /// input ≤ 0 or ≥ 1 gives 0 or 1.
        /// </summary>
        private static float Smooth(float t) {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }
    }

    // A snake thrown from the hand: where it sticks it bores in and stays, and it strikes at
    // whatever comes near, rooting what it bites. An owner keeps at most four planted.
    public class BuriedSnake : MonoBehaviour {
        /// <summary>
        /// Seconds left before the next strike attempt. It only counts down once the snake is
        /// planted.
        /// </summary>
        private float rearm = 0.4f;
        private ProjectileController controller;
        private ProjectileStickOnImpact stick;
        private Rigidbody rigidBody;
        private GameObject owner;
        private GameObject look;
        private bool planted = false;
        /// <summary>
        /// Owner to planted snakes, oldest first, shared by every instance. Entries are added in
        /// Plant on the server and pruned of destroyed snakes on each add and in Of.
        /// </summary>
        private static readonly Dictionary<GameObject, List<BuriedSnake>> buried =
            new Dictionary<GameObject, List<BuriedSnake>>();

        private void Start() {
            controller = GetComponent<ProjectileController>();
            stick = GetComponent<ProjectileStickOnImpact>();
            rigidBody = GetComponent<Rigidbody>();
            owner = controller ? controller.owner : null;
        }

        private void Update() {
            // Plant runs once, on the first frame the stick component reports the projectile as
            // stuck.
            if (!planted && stick && stick.stuck) Plant();
        }

        private void Plant() {
            planted = true;
            // The flight ghost is removed. The buried look below is parented to the snake itself
            // instead.
            if (controller && controller.ghost) Destroy(controller.ghost.gameObject);
            // The snake's forward axis at the moment it sticks serves as the outward axis. The
            // rotation maps world up onto it, and SnakeStrikeLook reads it back as its outward
            // direction.
            Vector3 up = transform.forward;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, up);
            if (KabutoAssets.trapLookPrefab) {
                look = Object.Instantiate(KabutoAssets.trapLookPrefab, transform);
                look.transform.localPosition = Vector3.forward * 0.12f;
                look.transform.localRotation = Quaternion.FromToRotation(Vector3.up, Vector3.forward);
            }
            if (KabutoAssets.plantEffect) EffectManager.SpawnEffect(KabutoAssets.plantEffect, new EffectData {
                origin = transform.position, rotation = rotation, scale = 1f
            }, false);
            if (KabutoAssets.dustEffect) EffectManager.SpawnEffect(KabutoAssets.dustEffect, new EffectData {
                origin = transform.position, rotation = rotation, scale = 0.8f
            }, false);
            // This strike effect's bite point sits 0.9 units out along the axis, so the snake
            // rears up in place when planted.
            if (KabutoAssets.snakeStrikeEffect) EffectManager.SpawnEffect(KabutoAssets.snakeStrikeEffect, new EffectData {
                origin = transform.position, rotation = rotation, start = transform.position + up * 0.9f
            }, false);
            Util.PlaySound(KabutoSounds.bury, gameObject);
            // Effects and sound play on every instance. Lifetime and the per-owner list are
            // handled only on the server, and only when there is an owner.
            if (!NetworkServer.active || !owner) return;
            ProjectileSimple simple = GetComponent<ProjectileSimple>();
            if (simple) simple.SetLifetime(float.MaxValue); // stays until newer snakes push it out
            if (!buried.TryGetValue(owner, out List<BuriedSnake> snakes))
                buried[owner] = snakes = new List<BuriedSnake>();
            // Destroyed snakes are pruned before counting, so they do not take up a slot.
            snakes.RemoveAll(snake => !snake);
            snakes.Add(this);
            // With trapMax 4 and four already planted, adding a fifth makes the count 5. Index 0
            // is removed and destroyed, leaving the newest four.
            while (snakes.Count > KabutoStaticValues.trapMax) { // stake one more, the oldest goes
                BuriedSnake old = snakes[0];
                snakes.RemoveAt(0);
                if (old) Object.Destroy(old.gameObject);
            }
        }

        private void FixedUpdate() {
            // All targeting and striking is server-only and needs an owner.
            if (!NetworkServer.active || !owner) return;
            if (!planted) {
                // In flight the body turns along its velocity, so the head leads.
                if (rigidBody && !rigidBody.isKinematic && rigidBody.velocity.sqrMagnitude > 1f) {
                    // Rotation follows velocity only while the body is non-kinematic and moving
                    // faster than 1 unit per second.
                    transform.rotation = Util.QuaternionSafeLookRotation(rigidBody.velocity.normalized);
                }
                return;
            }
            bool mist = KabutoKizuna.InMist(owner, transform.position);
            rearm -= Time.fixedDeltaTime * (mist ? 2f : 1f); // the mist rearms it twice as fast
            if (rearm > 0f) return;
            // The team comes from the projectile's team filter and falls back to Player.
            TeamIndex team = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.Player;
            // A snake strikes in the open: a wall between it and a target keeps it back, unless
            // it is in the mist, which also widens its reach.
            HurtBox target = Command.Pick(team, transform.position, mist ? 9f : KabutoStaticValues.trapTriggerRadius, false);
            if (target && !mist && Physics.Linecast(transform.position, target.transform.position,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) target = null;
            // With no valid target it checks again after 0.15 s rather than waiting a full
            // trapRearm.
            if (!target) { rearm = 0.15f; return; }
            rearm = KabutoStaticValues.trapRearm;
            Strike(target);
            // A mist strike also reports the bite for the owner.
            if (mist) KabutoKizuna.MistBite(owner);
        }

        // A bite ordered from outside: the snake's strike reaches the victim, which is hit and
        // then stunned.
        public void StrikeFor(CharacterBody by, CharacterBody victim, float coefficient, float stun) {
            // Ignored until the snake is planted. Resetting rearm keeps the automatic strike from
            // following right after.
            if (!planted || !by || !victim) return;
            rearm = KabutoStaticValues.trapRearm;
            Vector3 victimAt = victim.corePosition;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, transform.forward);
            if (KabutoAssets.snakeStrikeEffect) EffectManager.SpawnEffect(KabutoAssets.snakeStrikeEffect, new EffectData {
                origin = transform.position, rotation = rotation, start = victimAt
            }, true);
            Util.PlaySound(KabutoSounds.leap, gameObject);
            // The damage lands 0.15 s after the effect. Attacker and victim are checked again
            // because either may be gone by then.
            Later.Do(0.15f, delegate {
                if (!by || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;
                KizunaKit.Strike(by, victim, coefficient, Vector3.zero, DamageType.Generic, 1f);
                // The stun applies only if the victim survived the hit.
                if (stun > 0f && victim.healthComponent.alive) SetStateOnHurt.SetStunOnObject(victim.gameObject, stun);
                if (KabutoAssets.biteHitEffect) EffectManager.SpawnEffect(KabutoAssets.biteHitEffect, new EffectData {
                    origin = victim.corePosition, scale = 1f
                }, true);
            });
        }

        public static List<BuriedSnake> Of(GameObject owner) {
            // A null or unknown owner gets a fresh empty list. Otherwise the result is a pruned
            // copy, so callers cannot change the stored list.
            if (!owner || !buried.TryGetValue(owner, out List<BuriedSnake> snakes)) return new List<BuriedSnake>();
            snakes.RemoveAll(snake => !snake);
            return new List<BuriedSnake>(snakes);
        }

        private void Strike(HurtBox target) {
            CharacterBody ownerBody = owner.GetComponent<CharacterBody>();
            Vector3 hit = target.transform.position; // where the strike's look aims
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, transform.forward);
            if (KabutoAssets.snakeStrikeEffect) EffectManager.SpawnEffect(KabutoAssets.snakeStrikeEffect, new EffectData {
                origin = transform.position, rotation = rotation, start = hit
            }, true);
            if (KabutoAssets.dustEffect) EffectManager.SpawnEffect(KabutoAssets.dustEffect, new EffectData {
                origin = transform.position, rotation = rotation, scale = 1.2f
            }, true);
            Util.PlaySound(KabutoSounds.leap, gameObject);
            Later.Do(0.15f, delegate {
                // Owner body and target are checked again after the 0.15 s delay.
                if (!ownerBody || !target || !target.healthComponent || !target.healthComponent.alive) return;
                BlastAttack attack = new BlastAttack {
                    attacker = owner,
                    inflictor = this ? gameObject : owner,
                    teamIndex = ownerBody.teamComponent.teamIndex,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    position = target.transform.position,
                    radius = 1.6f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = KabutoStaticValues.trapDamage * ownerBody.damage,
                    baseForce = 0f,
                    crit = ownerBody.RollCrit(),
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                    procCoefficient = 1f
                };
                DamageAPI.AddModdedDamageType(attack, KabutoDamage.trap);
                attack.Fire();
                CharacterBody tBody = target.healthComponent.body;
                // The root is applied only to bodies that are neither champions nor bosses.
                if (tBody && !tBody.isChampion && !tBody.isBoss) tBody.AddTimedBuff(KabutoBuffs.rootBuff, KabutoStaticValues.trapRootDuration);
                if (KabutoAssets.biteHitEffect) EffectManager.SpawnEffect(KabutoAssets.biteHitEffect, new EffectData {
                    origin = target.transform.position, scale = 1f
                }, true);
            });
        }

        private void OnDestroy() {
            // The buried look is a child object and is destroyed along with the snake.
            if (look) Destroy(look);
        }
    }

    // The strike's look: the snake uncoils out of its hole (the effect's origin) past the rim,
    // then drops onto the bite point, and pulls back after.
    public class SnakeStrikeLook : MonoBehaviour {
        private Vector3 hole;
        private Vector3 bite;
        /// <summary>
        /// Axis along which the snake leaves its hole. It stays world up when there is no effect
        /// data.
        /// </summary>
        private Vector3 outward = Vector3.up;
        private bool placed = false;
        private float age = 0f;

        private void Update() {
            if (!placed) {
                EffectComponent effect = GetComponent<EffectComponent>();
                hole = effect && effect.effectData != null ? effect.effectData.origin : transform.position;
                if (effect && effect.effectData != null) outward = effect.effectData.rotation * Vector3.up;
                // Without effect data the bite point is one unit out from the snake's own
                // position.
                bite = effect && effect.effectData != null ? effect.effectData.start : transform.position + outward;
                placed = true;
            }
            age += Time.deltaTime;
            Vector3 tail = hole - outward * 1.5f; // under the rim until it is out of the hole
            // k climbs from 0 to 1 over 0.18 s, holds until 0.6 s, then falls to 0 by 0.95 s. For
            // example, age 0.09 gives 0.5 and age 0.775 gives 0.5.
            float k = age < 0.18f ? age / 0.18f : (age < 0.6f ? 1f : 1f - (age - 0.6f) / 0.35f);
            k = Mathf.Clamp01(k);
            // The mouth is one unit past the bite's height along the outward axis, and at least
            // 1.2 out. A bite 2 units out puts the mouth 3 units out.
            Vector3 mouth = hole + outward * Mathf.Max(1.2f, Vector3.Dot(bite - hole, outward) + 1f);
            // The first half of k carries the head from under the rim up to the mouth, and the
            // second half drops it onto the bite. Falling k replays this in reverse as the
            // pull-back.
            Vector3 head = k < 0.5f ? Vector3.Lerp(tail, mouth, k * 2f) : Vector3.Lerp(mouth, bite, (k - 0.5f) * 2f);
            Vector3 axis = head - tail;
            transform.position = head;
            // Rotation is left unchanged when the head almost meets the tail.
            if (axis.sqrMagnitude > 0.001f) transform.rotation = Quaternion.LookRotation(axis.normalized);
            float length = Mathf.Max(KabutoStaticValues.trapSnakeLength, axis.magnitude + 1f);
            // The z scale stretches to cover tail to head plus one unit, never shorter than
            // trapSnakeLength. The x and y scales stay at 7.
            transform.localScale = new Vector3(7f, 7f, length);
        }
    }

    // A launched body takes no fall damage and, unless told to keep it, steers less in the air,
    // until it has been airborne and lands again, or maxDuration runs out.
    public class LaunchFlight : MonoBehaviour {
        public const float airControl = 0.1f;
        private const float maxDuration = 6f;
        private const float minAirTime = 0.2f;
        private CharacterBody body;
        private CharacterMotor motor;
        private float normalAirControl;
        private float age = 0f;
        private bool airborne = false;

        /// <summary>
        /// Reuses an existing component and restarts its age and airborne flag, so a repeat launch
        /// extends the grace.
        /// </summary>
        public static void Begin(CharacterBody body, bool keepControl = false) {
            if (!body) return;
            LaunchFlight grace = body.GetComponent<LaunchFlight>();
            if (!grace) grace = body.gameObject.AddComponent<LaunchFlight>();
            grace.age = 0f;
            grace.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // On an active object AddComponent runs Awake at once, so motor and the saved air
            // control are already set here. An existing component keeps the air control it saved
            // in its own Awake.
            if (grace.motor && !keepControl) grace.motor.airControl = airControl;
        }

        private void Awake() {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            if (motor) normalAirControl = motor.airControl;
        }

        private void FixedUpdate() {
            age += Time.fixedDeltaTime;
            if (motor && !motor.isGrounded) airborne = true;
            // Ends after landing, once the body has been off the ground and more than 0.2 s have
            // passed, or after 6 s in any case. Touching ground before first leaving it does not
            // end it.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration) Destroy(this);
        }

        private void OnDestroy() {
            if (body) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            // The air control is restored to the value saved in Awake.
            if (motor) motor.airControl = normalAirControl;
        }
    }

    // One air attack per jump: spent marks it used until the body is on the ground again.
    public class AirChain : MonoBehaviour {
        /// <summary>
        /// Once true it stays true until FixedUpdate finds the body grounded.
        /// </summary>
        public bool spent = false;
        private CharacterMotor motor;

        public static AirChain Get(GameObject body) {
            // Adds the component on first use, so every caller shares one per body.
            AirChain chain = body.GetComponent<AirChain>();
            if (!chain) chain = body.AddComponent<AirChain>();
            return chain;
        }

        // True when the aim points at least the given angle below the horizon.
        public static bool LookingDown(Vector3 aim, float degrees) {
            // A zero-length aim gives false. With degrees 30, sin is 0.5, so the normalized aim
            // needs y ≤ −0.5.
            return aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);
        }

        private void Awake() {
            motor = GetComponent<CharacterMotor>();
        }

        // The chain is armed again the moment the body is grounded.
        private void FixedUpdate() {
            if (motor && motor.isGrounded) spent = false;
        }
    }

    // Per-body cast state: the direction kept for the next stroke.
    public class KabutoCast : MonoBehaviour {
        /// <summary>
        /// Zero until a direction is stored.
        /// </summary>
        public Vector3 wallInto = Vector3.zero;

        public static KabutoCast Get(GameObject body) {
            KabutoCast cast = body.GetComponent<KabutoCast>();
            if (!cast) cast = body.AddComponent<KabutoCast>();
            return cast;
        }
    }
}
