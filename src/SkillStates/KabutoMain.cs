using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
    /// <summary>
    /// Main state. Adds wall climbing: while airborne, holding jump against a wall climbs the
    /// surface, carried by the character's own move speed. Moving on a wall is 'WallRun' and
    /// hanging 'WallHang'; both play as cross-faded one-shots on the Wall, Override layer.
    /// </summary>
    public class KabutoMain : EntityStates.GenericCharacterMain
    {
        /// <summary>
        /// Ray heights above the feet: the chest ray decides whether there is a wall, and the shin
        /// ray only spots a ledge being topped.
        /// </summary>
        const float chestHeight = 1.2f;
        const float shinHeight = 0.35f;
        /// <summary>
        /// Walls are surfaces whose normal has |y| under 0.6, i.e. tilted more than about 53° from
        /// flat (cos 53.13° = 0.6), overhangs included.
        /// </summary>
        const float maxWallNormalUp = 0.6f;
        /// <summary>
        /// At 60 ticks a second this is 1.5 per tick, so reaching a climb speed of 12.7 takes about
        /// 9 ticks.
        /// </summary>
        const float wallAcceleration = 90f;
        const float wallTurnRate = 12f;
        internal const float stickSpeed = 1f; //the inward push just keeps the feet on the surface
        const float stillSpeed = 0.5f;
        const float ledgeForwardCoefficient = 0.5f;
        const float headingTurnRate = 720f;
        const float aimAlongWall = 0.35f;
        const float remoteStickSpeed = 2f; //a remote falling faster than this is not on a wall
        const float remoteFallMargin = 1.5f; //a remote falling slower than climb speed + margin keeps its wall
        const string wallLayer = "Wall, Override";
        const string runState = "WallRun";
        const string hangState = "WallHang";
        const string wallRunRate = "WallRun.playbackRate";
        const string wallHeadingParameter = "WallHeading";
        const string releaseState = "BufferEmpty"; //what gets played to let go

        const float backpedalAngle = 110f;
        const float backpedalHysteresis = 20f;
        const string aimWeightParameter = "aimWeight";
        const float aimWeightRate = 8f; //how quickly the pose fades each way

        bool climbing; //this frame, seen from the model
        bool gravityOff; //this client owns the suspension
        Vector3 intoWall; //unit, flat, toward the surface
        Vector3 wallVelocity; //the travel actually used, for the run pacing
        float heading; //smoothed, what the animator reads (degrees)
        float targetHeading;
        bool snapHeading; //first frame after contact
        string wallAnimation;
        int headingParameterFound; //0 unknown, -1 no, 1 yes
        Vector3 resumeWall; //inward when the last state ended on a wall (not synced)
        bool backpedaling; //hysteresis's own memory
        float aimWeight;
        float normalTurnSpeed = -1f;
        static readonly float attackSprintMinDot = Mathf.Cos(60f * Mathf.Deg2Rad);

        /// <summary>
        /// Runs on every client: the carried wall is cleared everywhere so a stale value never
        /// reaches a later state.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Components.KabutoCast cast = GetComponent<Components.KabutoCast>();
            if (cast)
            {
                //Resumes a climb across the state boundary. Not synced, so only the owner uses it.
                if (isAuthority) resumeWall = cast.wallInto;
                cast.wallInto = Vector3.zero;
            }
        }

        public override void GatherInputs()
        {
            base.GatherInputs();
            //Attacking away from the move direction: no sprint
            if (sprintInputReceived && hasInputBank && characterBody && Attacking())
            {
                Vector3 aim = inputBank.aimDirection; aim.y = 0f;
                Vector3 moving = inputBank.moveVector; moving.y = 0f;

                // cos 60° = 0.5, so sprint drops when the aim is more than 60° off the move
                // direction. A zero move vector normalizes to zero and gives a dot of 0, so
                // attacking while standing also drops sprint.
                if (Vector3.Dot(aim.normalized, moving.normalized) < attackSprintMinDot) sprintInputReceived = false;
            }
        }

        bool Attacking() => characterBody.shouldAim || inputBank.skill1.down || inputBank.skill2.down
            || inputBank.skill4.down;

        //Aiming while moving: never while climbing, where the model faces the wall, and not in
        //the other form
        bool AimsOnTheMove() => !climbing && characterBody && characterBody.shouldAim
            && !Forms.FormController.Shown(characterBody);

        //Faces the move input while firing, unless moving away from the aim (a step back)
        public override void HandleMovements()
        {
            base.HandleMovements();
            if (!hasCharacterDirection || !AimsOnTheMove()) { backpedaling = false; return; }

            Vector3 moving = moveVector;
            moving.y = 0f;
            if (moving.sqrMagnitude < 0.01f) return; //standing still: keep the aim as it is

            Vector3 aim = aimDirection;
            aim.y = 0f;
            float offAim = Vector3.Angle(aim, moving);

            // Hysteresis: stepping back starts above 110° off the aim and only ends below 90°, so
            // an angle near the edge does not flicker.
            backpedaling = offAim > (backpedaling ? backpedalAngle - backpedalHysteresis : backpedalAngle);
            if (!backpedaling) characterDirection.moveVector = moving;
        }

        //Fades the aiming pose in while aiming on the move and back out otherwise
        void UpdateAimWeight()
        {
            // At rate 8 a full fade either way takes 1/8 s.
            aimWeight = Mathf.MoveTowards(aimWeight, AimsOnTheMove() ? 1f : 0f, aimWeightRate * Time.deltaTime);
            if (modelAnimator) modelAnimator.SetFloat(aimWeightParameter, aimWeight);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The owner decides the climb from input; other clients infer it from the synced
            // motion.
            if (isAuthority) UpdateClimbing();
            else UpdateRemoteClimbing(false);
            if (climbing) FaceWall();
            UpdateWallAnimation();
        }

        public override void Update()
        {
            base.Update();
            UpdateAimWeight();
            //After GenericCharacterMain's own turn, once per rendered frame
            if (climbing) FaceWall();
            TurnOnWall();
        }

        public override void OnExit()
        {
            // Saved before StopClimbing, which clears climbing. The next KabutoMain reads it in
            // OnEnter to carry on up the same wall.
            if (climbing && isAuthority) Components.KabutoCast.Get(gameObject).wallInto = intoWall;
            StopClimbing();
            // Called after StopClimbing so the wall layer sees climbing as false and lets go of
            // the wall animation.
            UpdateWallAnimation();
            base.OnExit();
            //The aiming pose would otherwise outlive the state
            if (modelAnimator)
            {
                modelAnimator.SetFloat(aimWeightParameter, 0f);
                modelAnimator.SetFloat("aimPitchCycle", 0.5f);
                modelAnimator.SetFloat("aimYawCycle", 0.5f);
            }
        }

        //A held jump against a wall climbs the wall instead of spending the jump.
        public override void ProcessJump()
        {
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded
                && FindWall(chestHeight, WallDirection(), out _))
            {
                // Consuming the input keeps the air jump from being spent while base.ProcessJump
                // is skipped.
                jumpInputReceived = false;
                return;
            }
            base.ProcessJump();
        }

        void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank) { StopClimbing(); return; }

            bool wantsToClimb = inputBank.jump.down && !characterMotor.isGrounded;
            RaycastHit wall = default;
            bool wallFound = wantsToClimb && FindWall(chestHeight, WallDirection(), out wall);
            // The carried wall only helps on the first authority tick of a new state; after that
            // the climb keeps its own intoWall.
            resumeWall = Vector3.zero;
            if (wallFound) { Climb(wall); return; }

            if (climbing)
            {
                bool risingOff = wallVelocity.y > 0.5f;
                Vector3 awayFromWall = intoWall;
                StopClimbing();
                //Topping a wall hands you up and a little over, if you kept jumping across it
                if (wantsToClimb && risingOff && FindWall(shinHeight, awayFromWall, out _))
                    characterMotor.velocity = Vector3.up * Mathf.Max(KabutoStaticValues.climbLedgeBoost, ClimbSpeed())
                        + awayFromWall * characterBody.moveSpeed * ledgeForwardCoefficient;
            }
        }

        void Climb(RaycastHit wall)
        {
            Vector3 current = WallInto(wall);
            if (!climbing)
            {
                climbing = true;
                intoWall = current;
                wallVelocity = Vector3.zero;
                targetHeading = 0f;
                snapHeading = true;
            }
            else
            {
                // Exponential smoothing that does not depend on the tick rate: at 1/60 s the
                // factor is 1 - e^-0.2 ≈ 0.18 per tick.
                intoWall = Vector3.Slerp(intoWall, current, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized;
            }
            SetGravity(false);

            Vector3 wish = moveVector;
            wish.y = 0f;
            if (wish.sqrMagnitude > 0.01f) wish.Normalize();

            //The move vector split against the surface: climbing where you go, sliding along
            //when you steer across.
            float alongNormal = Vector3.Dot(wish, intoWall);
            // Example: pushing straight into the wall gives alongNormal 1 and travel straight up
            // at climb speed, and pulling away climbs down. At 45° into the wall the travel is
            // about 0.71 up and 0.71 sideways.
            Vector3 along = wish - intoWall * alongNormal;
            Vector3 wanted = (Vector3.up * alongNormal + along) * ClimbSpeed();

            wallVelocity = Vector3.MoveTowards(wallVelocity, wanted, wallAcceleration * Time.fixedDeltaTime);
            // The small inward push keeps FindWall hitting the surface on the next tick.
            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;
            characterMotor.moveDirection = Vector3.zero;
        }

        //The move speed read off the body, with the sprint factor applied when not sprinting.
        float ClimbSpeed()
        {
            if (!characterBody) return moveSpeedStat * KabutoStaticValues.climbSpeedCoefficient;

            float speed = characterBody.moveSpeed;
            if (!characterBody.isSprinting) speed *= characterBody.sprintingSpeedMultiplier;
            // Example: moveSpeed 7 with a sprint multiplier of 1.45 while not sprinting gives 7 ×
            // 1.45 × 1.25 ≈ 12.7.
            return speed * KabutoStaticValues.climbSpeedCoefficient;
        }

        void StopClimbing()
        {
            //A remote client climbs without owning the suspension
            if (!climbing && !gravityOff) return;
            climbing = false;
            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        static Vector3 WallInto(RaycastHit wall)
        {
            Vector3 flat = wall.normal;
            flat.y = 0f;
            return -flat.normalized;
        }

        void SetGravity(bool on)
        {
            // The granter count goes up or down only when the state really changes, so every +1 is
            // matched by exactly one -1. Without this check, repeated calls would leave gravity
            // off.
            if (!hasCharacterMotor || gravityOff == !on) return;
            gravityOff = !on;
            //Through the granter count rather than by replacing the target
            CharacterGravityParameters parameters = characterMotor.gravityParameters;
            parameters.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = parameters;
        }

        void FaceWall()
        {
            if (!hasCharacterDirection) return;
            //Taken over from GenericCharacterMain's own turn
            if (normalTurnSpeed < 0f)
            {
                normalTurnSpeed = characterDirection.turnSpeed;
                characterDirection.turnSpeed = 0f;
            }
            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        void ReleaseFacing()
        {
            if (normalTurnSpeed >= 0f && hasCharacterDirection)
                characterDirection.turnSpeed = normalTurnSpeed;
            normalTurnSpeed = -1f;
        }

        //The wall while on one, else the one carried over from the last state, else the held
        //direction, else the aim
        Vector3 WallDirection()
        {
            if (climbing) return intoWall;
            if (resumeWall.sqrMagnitude > 0.01f) return resumeWall;

            Vector3 wish = moveVector;
            wish.y = 0f;
            if (wish.sqrMagnitude < 0.01f && hasInputBank)
            {
                wish = inputBank.aimDirection;
                wish.y = 0f;
            }
            return wish;
        }

        //A remote client re-derives the climb from synced state (position, velocity, facing)
        //rather than trusting it from the packet.
        void UpdateRemoteClimbing(bool winged)
        {
            bool wasClimbing = climbing;
            climbing = false;
            //A larger margin to keep a wall you are already climbing
            float maxFallSpeed = wasClimbing ? ClimbSpeed() + remoteFallMargin : remoteStickSpeed;
            if (!winged && hasCharacterMotor && !characterMotor.isGrounded && estimatedVelocity.y >= -maxFallSpeed)
            {
                // Without intoWall, the facing is the best guess at where a wall would be.
                Vector3 direction = wasClimbing ? intoWall
                    : hasCharacterDirection ? characterDirection.forward : transform.forward;
                if (FindWall(chestHeight, direction, out RaycastHit wall))
                {
                    climbing = true;
                    Vector3 current = WallInto(wall);
                    intoWall = wasClimbing
                        ? Vector3.Slerp(intoWall, current, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized
                        : current;
                    //The synchronised velocity along the surface, for the run pacing
                    wallVelocity = estimatedVelocity - intoWall * Vector3.Dot(estimatedVelocity, intoWall);
                    if (!wasClimbing) { targetHeading = 0f; snapHeading = true; }
                }
            }
            if (!climbing)
            {
                //Estimated-velocity noise on the ground would otherwise aim the run animation
                wallVelocity = Vector3.zero;
                if (wasClimbing) ReleaseFacing();
            }
        }

        //A short ray out of the body at the given height. Anything steeper than a floor or a
        //ceiling counts as a wall
        bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }

            Vector3 origin = characterBody.footPosition + Vector3.up * height;
            float radius = characterMotor.capsuleRadius + KabutoStaticValues.climbWallDistance;
            return Physics.Raycast(origin, direction.normalized, out hit, radius,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        //Heading on the wall: moving turns with the travel, idling turns with the aim.
        void UpdateHeading(bool moving)
        {
            Vector3 turning = Vector3.zero;
            if (moving)
            {
                turning = wallVelocity;
            }
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                Vector3 aim = inputBank.aimDirection;
                Vector3 along = aim - intoWall * Vector3.Dot(aim, intoWall);
                if (along.magnitude >= aimAlongWall) turning = along;
            }

            if (turning.sqrMagnitude >= 0.0001f)
            {
                //Signed angle on the surface, 0 straight up
                Vector3 sideways = Vector3.Cross(Vector3.up, intoWall);
                // 0 is straight up, and travel along Cross(up, intoWall) gives -90. The opposite
                // direction gives 90, and straight down gives 180.
                targetHeading = Mathf.Atan2(-Vector3.Dot(turning, sideways), turning.y) * Mathf.Rad2Deg;
            }
            if (snapHeading) { heading = targetHeading; snapHeading = false; }
        }

        //Turns the heading toward its target once per rendered frame
        void TurnOnWall()
        {
            if (!climbing) return;
            // DeltaAngle wraps the result into -180..180, so the animator never sees the angle
            // grow without bound.
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(heading, targetHeading,
                headingTurnRate * Time.deltaTime));

            Animator animator = modelAnimator;
            if (HasHeadingParameter(animator)) animator.SetFloat(wallHeadingParameter, heading);
        }

        //Drives the Wall, Override layer: cross-faded one-shots.
        void UpdateWallAnimation()
        {
            Animator animator = modelAnimator;
            bool moving = wallVelocity.magnitude > stillSpeed;

            string wanted = null;
            if (climbing)
            {
                UpdateHeading(moving);
                string state = moving ? runState : hangState;
                if (HasState(animator, state)) wanted = state;
            }

            if (wanted != wallAnimation)
            {
                // Nothing is played when both are null. When the climb ends, the release state is
                // played instead.
                if (wanted != null || wallAnimation != null)
                    PlayCrossfade(wallLayer, wanted ?? releaseState, 0.15f);
                wallAnimation = wanted;
            }

            if (wanted != null && moving && animator)
            {
                //The run paced by the travel against the full climb speed
                float speed = Mathf.Max(1f, ClimbSpeed());
                // Example: 6.35 of travel against a climb speed of 12.7 gives a rate of 0.5. The
                // Max avoids dividing by a zero speed.
                animator.SetFloat(wallRunRate, Mathf.Clamp(wallVelocity.magnitude / speed, 0.3f, 1.5f));
            }
        }

        static bool HasState(Animator animator, string state)
        {
            if (!animator) return false;
            int layer = animator.GetLayerIndex(wallLayer);
            // GetLayerIndex returns -1 when the controller has no such layer.
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        //Checked once per instance: Animators without the parameter would warn every frame
        bool HasHeadingParameter(Animator animator)
        {
            if (!animator) return false;
            if (headingParameterFound == 0)
            {
                headingParameterFound = -1;
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                    if (parameter.name == wallHeadingParameter) headingParameterFound = 1;
            }
            return headingParameterFound > 0;
        }
    }
}
