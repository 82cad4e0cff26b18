/*
 * Runs a scripted intro. The body is rooted and, on the server, made invincible while a fixed list
 * of camera shots plays. Once the screen is clear, or maxWait has passed, a show clock starts. On
 * that clock three coffins rise at set times, a pose plays and then holds, snakes are built along
 * bone positions, and at goAt everything sinks or retracts. Raycasts first pick a facing with room
 * for every coffin, then re-check each coffin as it spawns. Only the authority ends the state,
 * either at duration or on input after skippableAfter, and OnExit undoes the buff, aim animator,
 * facing and camera.
 */
using EntityStates;
using KabutoMod.Modules;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Networking = UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    /// <summary>
    /// The intro: coffins rise around him, snakes coil over his body while he
    /// poses, then everything sinks away again. Skippable after a short while.
    /// </summary>
    public class KabutoIntro : BaseState
    {
        /// <summary>
        /// These lists fill as coffins and snakes spawn, and Go walks both of them to sink or
        /// retract whatever still exists.
        /// </summary>
        private readonly List<Components.CoffinRise> coffins = new List<Components.CoffinRise>();
        private readonly List<Components.PoseSnake> snakes = new List<Components.PoseSnake>();

        private CharacterModel characterModel;
        private AimAnimator aimAnimator;
        private Components.IntroCamera introCamera;
        private Transform model;
        /// <summary>
        /// These are captured once in OnEnter and form the fixed frame that every coffin and snake
        /// position is built from.
        /// </summary>
        private Vector3 feet, forward, right;

        /// <summary>
        /// showStart is the fixedAge at the moment the screen cleared, and every show timing below
        /// is measured from it.
        /// </summary>
        private bool showing;
        private float showStart;
        private int coffinsUp;
        /// <summary>
        /// These one-shot flags make each stage fire once, even though FixedUpdate checks them
        /// every tick.
        /// </summary>
        private bool posed, held, snaked, gone;

        private float ShowTime => fixedAge - showStart;

        public override void OnEnter()
        {
            base.OnEnter();

            feet = characterBody.footPosition;
            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            facing.y = 0f;
            // The facing is flattened onto the ground plane. A facing that is zero or nearly
            // vertical falls back to world forward.
            forward = (facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward);

            // If there is no room for the coffins this way, turn until there is
            forward = WithRoom(forward);
            // Crossing up with forward gives his horizontal right-hand direction, so positive
            // across values passed to L lie to his right.
            right = Vector3.Cross(Vector3.up, forward).normalized;
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
                characterDirection.forward = forward;
            }

            model = GetModelTransform();
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            aimAnimator = GetAimAnimator();
            // The aim animator is turned off for the intro, and OnExit turns it back on.
            if (aimAnimator) aimAnimator.enabled = false;

            // Several shot values reuse snakesAt and skippableAfter, so changing those constants
            // also changes the shots.
            introCamera = new Components.IntroCamera(gameObject, feet, forward,
                new[]
                {
                    new Components.IntroCamera.Shot(0f, 165f, 9.5f, 4.8f, 1.2f, 55f),
                    new Components.IntroCamera.Shot(1.2f, 150f, 8.8f, 4.6f, skippableAfter, 55f),
                    new Components.IntroCamera.Shot(1.8f, 85f, 6f, 8f, skippableAfter, 55f),
                    new Components.IntroCamera.Shot(snakesAt, 12f, 3.6f, 1.75f, 1.5f, 48f),
                    new Components.IntroCamera.Shot(5.7f, 4f, 2.9f, 1.7f, 1.55f, 44f),
                    new Components.IntroCamera.Shot(6.6f, -12f, 4.6f, 2.2f, 1.4f, 52f),
                });
            introCamera.unscaled = true;

            if (Networking.NetworkServer.active)
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            // Velocity is cleared once here on the authority, and FixedUpdate keeps it pinned from
            // then on.
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;
        }

        // The first angle from him that leaves a coffin where it was aimed
        private Vector3 WithRoom(Vector3 forward)
        {
            // Turns are tried nearest first, alternating sides, up to facing fully away. If no
            // turn leaves room for all three coffins, the original facing is kept.
            foreach (float turn in new[] { 0f, 45f, -45f, 90f, -90f, 135f, -135f, 180f })
            {
                Vector3 way = Quaternion.AngleAxis(turn, Vector3.up) * forward;
                if (coffinAngles.All(angle => CoffinSpot(way, angle, out _))) return way;
            }
            return forward;
        }

        private bool CoffinSpot(Vector3 way, float angle, out Vector3 spot)
        {
            // Example: with angle 180 the direction points behind him. The chest ray then looks
            // 3.6 m (2.9 + 0.7) for walls, and the downward ray from 2.5 m above the spot accepts
            // ground down to 3.5 m below foot level.
            Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * way;
            Vector3 chest = feet + Vector3.up * 1.5f;
            spot = feet + direction * coffinDistance;
            if (Physics.Raycast(chest, direction, coffinDistance + 0.7f, LayerIndex.world.mask,
                QueryTriggerInteraction.Ignore)) return false;
            if (!Physics.Raycast(spot + Vector3.up * 2.5f, Vector3.down, out RaycastHit hit, 6f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return false;
            // The spot is snapped to the ground hit so the coffin stands on the floor.
            spot = hit.point;
            return true;
        }

        public override void Update()
        {
            base.Update();
            // age advances every frame, which keeps the camera smooth between fixed ticks. The
            // camera holds at time 0 until the show starts.
            introCamera.Update(showing ? age - showStart : 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Rooted and facing the same way for the whole intro
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Only downward speed survives, so he can still drop to the ground but cannot
                // slide or rise.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            // Facing is reapplied every tick on every instance, so nothing turns him during the
            // intro.
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
                characterDirection.forward = forward;
            }

            if (!showing)
            {
                // Wait until the screen is clear, but no longer than maxWait
                if (!Components.IntroCamera.ScreenClear() && fixedAge < maxWait) return;
                showing = true;
                showStart = fixedAge;
            }
            // If time jumps, several coffins can rise in one tick. coffinsUp advances even when
            // RaiseCoffin finds no room, so a blocked coffin is skipped, not retried.
            float t = ShowTime;

            while (coffinsUp < coffinAngles.Length && t >= coffinTimes[coffinsUp]) RaiseCoffin(coffinsUp++);

            if (!posed && t >= poseAt)
            {
                posed = true;
                PlayCrossfade("FullBody, Override", "IntroPoseIn", "Roll.playbackRate",
                    KabutoAnimator.ClipLength("IntroPoseIn"), 0.15f);
                StormVoice.Say(gameObject, KabutoVoiceLines.Intro, 1f, true);
            }
            // This switches to IntroPose 0.03 s before IntroPoseIn would finish, so there is no
            // gap between the two clips.
            if (posed && !held && t >= poseAt + KabutoAnimator.ClipLength("IntroPoseIn") - 0.03f)
            {
                held = true;
                PlayCrossfade("FullBody, Override", "IntroPose", 0.06f);
            }
            if (!snaked && t >= snakesAt) Snakes();
            if (!gone && t >= goAt) Go();
            // Non-authority instances still run every visual stage above, but only the authority
            // decides when to leave.
            if (!isAuthority) return;
            // Skipping needs both at least skippableAfter (1.3 s) of show time and input from
            // WantsToGo.
            if (t >= duration || (t >= skippableAfter && WantsToGo()))
                outer.SetNextStateToMain();
        }

        // --- The summon ---

        private void RaiseCoffin(int index)
        {
            // A missing prefab or no room skips this coffin. The spot is looked up again here so
            // the coffin lands on the ground hit.
            if (!KabutoAssets.coffinPrefab
                || !CoffinSpot(forward, coffinAngles[index], out Vector3 spot)) return;

            // The first coffin faces straight ahead, the others lean inwards
            float lean = index == 0 ? 0f : -Mathf.Sign(coffinAngles[index]) * 25f;
            // For angle -78 the lean is +25, and for 78 it is -25, which turns each side coffin 25
            // degrees toward the middle.
            Quaternion rotation = Quaternion.LookRotation(
                Quaternion.AngleAxis(lean, Vector3.up) * forward);

            var coffin = Object.Instantiate(KabutoAssets.coffinPrefab, spot, rotation);
            var rise = coffin.AddComponent<Components.CoffinRise>();
            rise.riseTime = coffinRise;
            rise.opens = false;
            // The coffin is kept in the list so Go can sink it later.
            coffins.Add(rise);

            if (KabutoAssets.dustEffect)
                EffectManager.SpawnEffect(KabutoAssets.dustEffect,
                    new EffectData { origin = spot, scale = 2.2f }, false);
            Util.PlaySound(KabutoSounds.coffin, coffin);
            RoR2.ShakeEmitter.CreateSimpleShakeEmitter(
                spot, new Wave { amplitude = 1.2f, frequency = 16f, cycleOffset = 0f },
                0.3f, 20f, true);
        }

        // Snakes coiled over his body: both arms, the neck and head, the
        // waist, and both legs
        private void Snakes()
        {
            // The flag is set first, so a missing model or missing bones still prevents further
            // attempts.
            snaked = true;
            if (!model) return;

            // Bone searches every child, inactive ones included, for a name ending in a space plus
            // the bone name, and it rescans the hierarchy on each call.
            Transform Bone(string name) => model.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(child => child.name.EndsWith(" " + name));
            Transform pelvis = Bone("pelvis");
            // A plain spine bone is used when no spine1 is found.
            Transform spine = Bone("spine1") ?? Bone("spine");
            Transform neck = Bone("neck");
            if (!pelvis || !spine || !neck)
            {
                Log.Warning("[KabutoIntro] no pelvis/spine/neck bone: no snakes");
                return;
            }
            // made counts Make calls, including failed ones, so each snake gets a different made *
            // 0.37 value.
            int made = 0;

            // Positions are offsets from his feet in his own frame. For example, L(0.6f, 1.55f,
            // 0.1f) is 0.6 m to his right, 1.55 m up and 0.1 m ahead.
            Vector3 L(float across, float up, float ahead) => feet + right * across + Vector3.up * up + forward * ahead;
            // Hints default to up. Each hints list is kept the same length as its points list,
            // with one hint per point.
            List<Vector3> Ups(int count) => Enumerable.Repeat(Vector3.up, count).ToList();
            // Every snake comes up from below the ground through his body
            List<Vector3> Inside() => new List<Vector3>
            {
                feet - Vector3.up * 2.5f, feet - Vector3.up * 0.5f, pelvis.position, spine.position,
            };
            // Thickness and the other trailing arguments are shared by every snake, and only the
            // points, hints, exit, delay and jaw value change per call.
            void Make(List<Vector3> points, List<Vector3> hints, Vector3 exit, float delay, float jaw)
            {
                var snake = Components.PoseSnake.Create(points, hints, exit, snakeThickness, delay, jaw,
                    made++ * 0.37f, 0.95f, 0.45f, -1f);
                if (snake) snakes.Add(snake);
            }

            // --- His arms: up to the shoulder, out to the hand, one loop
            // round the forearm, then back off over the shoulder
            foreach (float sign in new[] { 1f, -1f })
            {
                string side = sign > 0f ? "r" : "l";
                Transform upper = Bone(side + " upperarm");
                Transform fore = Bone(side + " forearm");
                Transform hand = Bone(side + " hand");
                if (!upper || !fore || !hand) continue;
                var points = Inside();
                points.Add(upper.position);
                points.Add(fore.position);
                points.Add(hand.position);
                var hints = Ups(points.Count);
                Vector3 axis = (fore.position - hand.position).normalized;   // hand -> forearm
                // ringUp is the direction closest to up that is perpendicular to the forearm. ringSide
                // completes the ring and is mirrored per arm.
                Vector3 ringUp = Vector3.ProjectOnPlane(Vector3.up, axis).normalized;
                // Multiplying by sign mirrors the winding, so the two arms coil in opposite
                // directions.
                Vector3 ringSide = Vector3.Cross(axis, ringUp) * sign;
                for (int i = 1; i <= 8; i++)
                {
                    // As i runs from 1 to 8, f runs from 0.125 to 1. That makes one full turn of
                    // radius 0.14 m while sliding from the hand to 85% of the way toward the
                    // forearm, and each arc direction doubles as that point's hint.
                    float f = i / 8f;
                    float angle = f * Mathf.PI * 2f;
                    Vector3 arc = ringUp * Mathf.Cos(angle) + ringSide * Mathf.Sin(angle);
                    points.Add(Vector3.Lerp(hand.position, fore.position, f * 0.85f) + arc * 0.14f);
                    hints.Add(arc);
                }
                // These points run back up past the shoulder and forward, ending about 2 m up in
                // front of him.
                points.Add(L(sign * 0.6f, 1.55f, 0.10f));
                points.Add(L(sign * 0.68f, 1.90f, 0.15f));
                points.Add(L(sign * 0.52f, 2.02f, 0.42f));
                hints.AddRange(Ups(3));
                // The left arm's snake starts 0.12 s after the right arm's.
                Make(points, hints, hand.position, sign > 0f ? 0f : 0.12f, 42f);
            }

            // --- The neck and the head ---
            {
                var points = Inside();
                points.Add(neck.position);
                // crown is also passed as this snake's exit argument.
                Vector3 crown = L(0.16f, 1.62f, -0.12f);
                points.Add(crown);
                // The path wraps from behind his head round his right side and ends 0.82 m in
                // front of him on the left.
                points.Add(L(0.34f, 1.66f, 0.02f));
                points.Add(L(0.26f, 1.46f, 0.30f));
                points.Add(L(-0.05f, 1.28f, 0.42f));
                points.Add(L(-0.30f, 1.12f, 0.60f));
                points.Add(L(-0.36f, 1.15f, 0.82f));
                var hints = Ups(points.Count);
                Make(points, hints, crown, 0.25f, 46f);
            }

            // --- The torso, round the waist ---
            {
                var points = Inside();
                // waist sits 0.34 m behind him at 1 m up and is passed as the exit argument.
                Vector3 waist = L(0f, 1f, -0.34f);
                points.Add(waist);
                var hints = Ups(points.Count);
                // The angle steps through 300, 325, 350, 375, 400 and 425, giving six points on a
                // 0.46 m circle. At 300 the offset is 0.5 right and 0.87 back, at 360 it is
                // straight right, and at 425 it is about 0.42 right and 0.91 ahead, while the
                // height sinks from 1.0 to about 0.91 m.
                for (float an = 300f; an <= 445f; an += 25f)
                {
                    float r = an * Mathf.Deg2Rad;
                    float height = Mathf.Lerp(1.00f, 0.9f, (an - 300f) / 145f);
                    Vector3 arc = right * Mathf.Cos(r) + forward * Mathf.Sin(r);
                    points.Add(feet + arc * 0.46f + Vector3.up * height);
                    hints.Add(arc);
                }
                points.Add(L(0.28f, 0.98f, 0.72f));
                points.Add(L(0.22f, 1.10f, 0.95f));
                hints.AddRange(Ups(2));
                Make(points, hints, waist, 0.35f, 40f);
            }

            // --- The legs ---
            foreach (float sign in new[] { -1f, 1f })
            {
                var points = Inside();
                // foot sits 1.25 m up and 0.3 m behind him, and it is passed as the exit argument.
                Vector3 foot = L(sign * 0.15f, 1.25f, -0.3f);
                points.Add(foot);
                // The left leg's path peaks 0.15 m higher than the right leg's.
                float topHeight = sign < 0f ? 2.35f : 2.20f;
                points.Add(L(sign * 0.45f, 1.42f, -0.4f));
                points.Add(L(sign * 0.78f, 1.78f, -0.30f));
                points.Add(L(sign * 0.90f, topHeight - 0.15f, -0.08f));
                points.Add(L(sign * 0.80f, topHeight + 0.05f, 0.20f));
                points.Add(L(sign * 0.62f, topHeight - 0.02f, 0.45f));
                // The left leg's snake starts at 0.45 s, and the right leg's reuses coffinRise,
                // which is 0.55 s.
                Make(points, Ups(points.Count), foot, sign < 0f ? 0.45f : coffinRise, 44f);
            }

            Util.PlaySound(KabutoSounds.leap, gameObject);
        }

        private void Go()
        {
            gone = true;
            // The null checks skip any snake or coffin already destroyed.
            foreach (var snake in snakes) if (snake) snake.Retract();
            foreach (var rise in coffins) if (rise) rise.Sink();
            // The full-body pose layer is blended back out.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.35f);
        }

        private bool WantsToGo()
        {
            if (!inputBank) return false;
            // A squared length of 0.04 means move input longer than 0.2. Any jump, sprint or skill
            // button also counts.
            return inputBank.moveVector.sqrMagnitude > 0.04f
                || inputBank.jump.down
                || inputBank.sprint.down
                || inputBank.skill1.down || inputBank.skill2.down
                || inputBank.skill3.down || inputBank.skill4.down;
        }

        /// <summary>
        /// OnExit undoes what OnEnter set up, and it also runs when the intro is skipped or cut
        /// short.
        /// </summary>
        public override void OnExit()
        {
            // An early exit still sinks the coffins and retracts the snakes.
            if (!gone) Go();
            if (characterDirection) characterDirection.forward = forward;
            if (aimAnimator) aimAnimator.enabled = true;
            introCamera.Release(0.6f);
            if (Networking.NetworkServer.active)
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the show starts and during its first skippableAfter seconds, only Death-level
            // interrupts get through. After that, ordinary skills may cut in.
            if (!showing || ShowTime < skippableAfter) return InterruptPriority.Death;
            return InterruptPriority.Skill;
        }

        /// <summary>
        /// Every time here is seconds of show time, except maxWait, which counts from entering the
        /// state. coffinDistance is metres from his feet.
        /// </summary>
        private const float maxWait = 6f, coffinDistance = 2.9f, coffinRise = 0.55f, poseAt = 2.15f, snakesAt = 2.45f, goAt = 6.1f, duration = 6.6f, skippableAfter = 1.3f;
        /// <summary>
        /// Coffin angles are measured from forward: one coffin stands straight behind him and two
        /// slightly ahead of his sides. coffinTimes gives each coffin its rise time by index.
        /// </summary>
        private static readonly float[] coffinAngles = { 180f, -78f, 78f };
        private static readonly float[] coffinTimes = { 0.15f, 0.40f, 0.65f };
        private const float snakeThickness = 0.12f;
    }
}
