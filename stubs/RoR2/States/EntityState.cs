// Stand-in for the game (RoR2): the entity state base classes, Idle and the plain states (plain C#).
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        public float age;
        public float fixedAge;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        // One host runs everything here, so the host has authority over every entity.
        public bool isAuthority => NetworkServer.active;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();

        public T GetComponent<T>() where T : Component
        {
            return outer ? outer.GetComponent<T>() : null;
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        public Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        public ChildLocator GetModelChildLocator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<ChildLocator>() : null;
        }

        public AimAnimator GetAimAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<AimAnimator>() : null;
        }

        public Transform FindModelChild(string childName)
        {
            ChildLocator locator = GetModelChildLocator();
            return locator ? locator.FindChild(childName) : null;
        }

        public TeamIndex GetTeam()
        {
            TeamComponent team = teamComponent;
            return team ? team.teamIndex : TeamIndex.None;
        }

        public Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank)
            {
                return bank.GetAimRay();
            }
            return new Ray(transform.position, transform.forward);
        }

        public void StartAimMode(float duration = 2f, bool snap = false)
        {
            InputBankTest bank = inputBank;
            CharacterDirection direction = characterDirection;
            if (snap && bank && direction)
            {
                direction.forward = bank.aimDirection;
            }
            CharacterBody body = characterBody;
            if (body)
            {
                body.SetAimTimer(duration);
            }
        }

        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer >= 0)
            {
                animator.Play(animationStateName, layer, 0f);
            }
        }

        // The rate parameter is set so the clip lasts the given duration.
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer < 0)
            {
                return;
            }
            if (transition > 0f)
            {
                animator.CrossFadeInFixedTime(animationStateName, transition, layer);
            }
            else
            {
                animator.Play(animationStateName, layer, 0f);
            }
            SetPlaybackRate(animator, layer, animationStateName, playbackRateParam, duration);
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer >= 0)
            {
                animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            }
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer < 0)
            {
                return;
            }
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            SetPlaybackRate(animator, layer, animationStateName, playbackRateParam, duration);
        }

        static void SetPlaybackRate(Animator animator, int layer, string state, string playbackRateParam, float duration)
        {
            if (string.IsNullOrEmpty(playbackRateParam))
            {
                return;
            }
            AnimatorStateInfo info = animator.IsInTransition(layer) ? animator.GetNextAnimatorStateInfo(layer) : animator.GetCurrentAnimatorStateInfo(layer);
            // If the played state is not yet the layer's current or next state, or has no length,
            // the stub takes its length as one second. A duration of 0.5 then sets the rate to 2,
            // and a duration of zero or less sets it to 1. The game's helper updates the animator
            // by zero time before it reads the new state's length.
            float length = info.IsName(state) && info.length > 0f ? info.length : 1f;
            animator.SetFloat(playbackRateParam, duration > 0f ? length / duration : 1f);
        }
    }

    // Reads the body's stats as it enters.
    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                attackSpeedStat = body.attackSpeed;
                damageStat = body.damage;
                critStat = body.crit;
                moveSpeedStat = body.moveSpeed;
            }
        }

        public bool RollCrit()
        {
            CharacterBody body = characterBody;
            return Util.CheckRoll(critStat, body ? body.master : null);
        }
    }

    public class BaseSkillState : BaseState
    {
    }

    public class Idle : EntityState
    {
    }

    // The state a machine holds before its first one.
    public class Uninitialized : EntityState
    {
    }

    // The common part of main states: the model's animator and the velocity seen from the motion.
    public class BaseCharacterMain : BaseState
    {
        public Animator modelAnimator;
        public Vector3 estimatedVelocity;
        Vector3 lastPosition;

        public bool hasCharacterMotor => characterMotor;
        public bool hasCharacterDirection => characterDirection;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            lastPosition = transform.position;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Vector3 position = transform.position;
            if (Time.fixedDeltaTime > 0f)
            {
                estimatedVelocity = (position - lastPosition) / Time.fixedDeltaTime;
            }
            lastPosition = position;
        }
    }

    // The body's main state: input bank to motor, facing, sprint, jumps and the four skill buttons.
    public class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived;
        public bool sprintInputReceived;

        public bool hasInputBank => inputBank;

        public override void OnEnter()
        {
            base.OnEnter();
            InputBankTest bank = inputBank;
            aimDirection = bank ? bank.aimDirection : transform.forward;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public override void OnExit()
        {
            CharacterMotor motor = characterMotor;
            if (isAuthority && motor)
            {
                motor.moveDirection = Vector3.zero;
            }
            base.OnExit();
        }

        public virtual void GatherInputs()
        {
            InputBankTest bank = inputBank;
            if (!bank)
            {
                return;
            }
            moveVector = bank.moveVector;
            aimDirection = bank.aimDirection;
            jumpInputReceived = bank.jump.justPressed;
            sprintInputReceived = bank.sprint.down;
        }

        // Moves along the input at move speed, faces the aim while aiming else the move, then jumps.
        public virtual void HandleMovements()
        {
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = moveVector;
            }
            CharacterDirection direction = characterDirection;
            if (direction)
            {
                CharacterBody body = characterBody;
                Vector3 aim = aimDirection;
                aim.y = 0f;
                direction.moveVector = body && body.shouldAim && aim.sqrMagnitude > 0.0001f ? aim : moveVector;
            }
            ProcessJump();
        }

        public virtual void ProcessJump()
        {
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            if (!jumpInputReceived || !motor || !body)
            {
                return;
            }
            jumpInputReceived = false;
            if (motor.jumpCount >= body.maxJumpCount)
            {
                return;
            }
            Vector3 flat = moveVector;
            flat.y = 0f;
            // On the ground a jump keeps the motor's velocity. In the air it uses the flat move
            // input times move speed instead. Either way the upward speed becomes jumpPower.
            // Unlike the game, no jump sound or effect plays.
            Vector3 velocity = motor.isGrounded ? motor.velocity : flat * body.moveSpeed;
            velocity.y = body.jumpPower;
            motor.Motor.ForceUnground();
            motor.velocity = velocity;
            motor.jumpCount++;
        }

        public virtual void PerformInputs()
        {
            CharacterBody body = characterBody;
            if (body)
            {
                Vector3 flat = moveVector;
                flat.y = 0f;
                // Here sprinting lasts only while the button is held and the flat input has a
                // squared length over 0.01, which is a length over 0.1. In the game, sprinting
                // that has started stays on after the button is released.
                bool sprinting = sprintInputReceived && flat.sqrMagnitude > 0.01f;
                if (body.isSprinting != sprinting)
                {
                    body.isSprinting = sprinting;
                }
            }
            InputBankTest bank = inputBank;
            SkillLocator skills = skillLocator;
            if (!bank || !skills)
            {
                return;
            }
            HandleSkill(skills.primary, ref bank.skill1);
            HandleSkill(skills.secondary, ref bank.skill2);
            HandleSkill(skills.utility, ref bank.skill3);
            HandleSkill(skills.special, ref bank.skill4);
        }

        // A key-press skill runs once per press; a held button keeps trying the others.
        void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || (skill.mustKeyPress && button.hasPressBeenClaimed))
            {
                return;
            }
            if (skill.ExecuteIfReady())
            {
                button.hasPressBeenClaimed = true;
            }
        }
    }

    // Held still for stunDuration seconds, then back to the main state.
    public class StunState : BaseCharacterMain
    {
        public float stunDuration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterDirection direction = characterDirection;
            if (direction)
            {
                direction.moveVector = Vector3.zero;
            }
            PlayCrossfade("Body", "Stun", 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = Vector3.zero;
            }
            if (isAuthority && fixedAge >= stunDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }

    // A body's death: stops, plays the death animation, then the model and body go after a while.
    public class GenericCharacterDeath : BaseState
    {
        const float bodyPreservationDuration = 1f;
        bool destroyed;

        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = Vector3.zero;
            }
            CharacterDirection direction = characterDirection;
            if (direction)
            {
                direction.moveVector = Vector3.zero;
            }
            PlayDeathAnimation();
        }

        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            PlayCrossfade("Body", "Death", crossfadeDuration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (NetworkServer.active && shouldAutoDestroy && !destroyed && fixedAge >= bodyPreservationDuration)
            {
                destroyed = true;
                Transform model = GetModelTransform();
                if (model && !model.IsChildOf(transform))
                {
                    Object.Destroy(model.gameObject);
                }
                Object.Destroy(gameObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

namespace EntityStates.Commando
{
    public class DeathState : GenericCharacterDeath
    {
    }
}
