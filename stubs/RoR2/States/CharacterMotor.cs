// Stand-in for the game (RoR2, KinematicCharacterController): the body's motor and facing (plain C#, world-collider casts).
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    // While any anti-gravity granter is channelled, gravity is off.
    public struct CharacterGravityParameters
    {
        public int channeledAntiGravityGranterCount;
    }

    // Moves the body each fixed step: gravity, steering toward moveDirection at the body's move
    // speed (airControl in the air), root motion, sliding along world colliders and grounding.
    public class CharacterMotor : MonoBehaviour
    {
        const float skin = 0.05f, stepHeight = 0.5f, groundSnap = 0.3f, minGroundNormalY = 0.5f;

        public Vector3 velocity;
        public Vector3 moveDirection;
        public Vector3 rootMotion;
        /// <summary>
        /// Fixed at 100 in this stub; the game's motor has a public mass field that is set per
        /// body.
        /// </summary>
        const float mass = 100f;
        public float airControl = 0.25f;
        public CharacterGravityParameters gravityParameters;
        public int jumpCount;
        CapsuleCollider capsuleCollider;
        bool gravityEnabled = true;
        internal bool grounded;
        internal float ungroundTimer;
        KinematicCharacterMotor motor;

        public bool isGrounded => grounded;

        public bool useGravity
        {
            get { return gravityEnabled && gravityParameters.channeledAntiGravityGranterCount <= 0; }
            set { gravityEnabled = value; }
        }

        public KinematicCharacterMotor Motor
        {
            get
            {
                if (!motor)
                {
                    motor = GetComponent<KinematicCharacterMotor>();
                    if (!motor)
                    {
                        motor = gameObject.AddComponent<KinematicCharacterMotor>();
                    }
                }
                return motor;
            }
        }

        CapsuleCollider Capsule => capsuleCollider ? capsuleCollider : capsuleCollider = GetComponent<CapsuleCollider>();
        public float capsuleRadius => Capsule ? Capsule.radius : 0.5f;
        float capsuleHeight => Capsule ? Capsule.height : 2f;
        Vector3 footOffset => (Capsule ? Capsule.center : Vector3.zero) + Vector3.down * (capsuleHeight * 0.5f);

        float walkSpeed
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.moveSpeed : 0f;
            }
        }

        float acceleration
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.acceleration : 0f;
            }
        }

        /// <summary>
        /// This stub ignores alwaysApply and disableAirControlUntilCollision; the game's motor uses
        /// the latter to switch off air control until the body next collides.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            Vector3 change = force / mass;
            if (change.y > 0f)
            {
                Motor.ForceUnground();
            }
            velocity += change;
        }

        // The motor moves the body itself, so its rigidbody is kinematic.
        void Awake()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body)
            {
                body.isKinematic = true;
            }
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (ungroundTimer > 0f)
            {
                ungroundTimer -= dt;
            }
            if (!grounded && useGravity)
            {
                velocity += Physics.gravity * dt;
            }
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 target = moveDirection * walkSpeed;
            target.y = 0f;
            float rate = acceleration * (grounded ? 1f : airControl);
            flat = Vector3.MoveTowards(flat, target, rate * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            Vector3 displacement = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            Move(displacement);
        }

        void Move(Vector3 displacement)
        {
            Vector3 position = transform.position;
            Vector3 flat = new Vector3(displacement.x, 0f, displacement.z);
            if (flat.sqrMagnitude > 1e-10f)
            {
                Vector3 allowed = Sweep(position, flat, out Vector3 normal);
                if (allowed != flat)
                {
                    velocity -= normal * Mathf.Min(0f, Vector3.Dot(velocity, normal));
                    Vector3 rest = flat - allowed;
                    rest -= normal * Vector3.Dot(rest, normal);
                    rest.y = 0f;
                    position += allowed;
                    flat = rest.sqrMagnitude > 1e-10f ? Sweep(position, rest, out _) : Vector3.zero;
                }
                position += flat;
            }

            bool wasGrounded = grounded;
            grounded = false;
            float dy = displacement.y;
            int world = LayerIndex.world.mask;
            if (dy > 0f)
            {
                Vector3 top = position + footOffset + Vector3.up * (capsuleHeight - capsuleRadius);
                if (Physics.SphereCast(top, capsuleRadius * 0.9f, Vector3.up, out RaycastHit ceiling, dy + skin, world, QueryTriggerInteraction.Ignore)
                    && ceiling.normal.y < 0f)
                {
                    dy = Mathf.Max(0f, ceiling.distance - skin);
                    velocity.y = Mathf.Min(0f, velocity.y);
                }
                position.y += dy;
            }
            else if (ungroundTimer <= 0f)
            {
                // From the capsule's top, so a body set partly into the ground is lifted out of it.
                float above = Mathf.Max(stepHeight, capsuleHeight);
                Vector3 origin = position + footOffset + Vector3.up * above;
                float reach = above - dy + (wasGrounded ? groundSnap : 0f);
                if (Physics.Raycast(origin, Vector3.down, out RaycastHit ground, reach, world, QueryTriggerInteraction.Ignore)
                    && ground.normal.y >= minGroundNormalY)
                {
                    position.y = ground.point.y - footOffset.y;
                    grounded = true;
                }
                else
                {
                    position.y += dy;
                }
            }
            else
            {
                position.y += dy;
            }
            if (grounded)
            {
                velocity.y = Mathf.Max(0f, velocity.y);
                if (!wasGrounded)
                {
                    jumpCount = 0;
                }
            }
            transform.position = position;
        }

        // How far the capsule can go along a flat move before a wall (walkable slopes don't stop it).
        Vector3 Sweep(Vector3 position, Vector3 move, out Vector3 normal)
        {
            normal = Vector3.zero;
            float length = move.magnitude;
            Vector3 direction = move / length;
            float radius = capsuleRadius;
            Vector3 foot = position + footOffset;
            Vector3 low = foot + Vector3.up * Mathf.Max(radius, Mathf.Min(stepHeight + radius, capsuleHeight - radius));
            Vector3 high = foot + Vector3.up * Mathf.Max(radius, capsuleHeight - radius);
            float allowed = length;
            int world = LayerIndex.world.mask;
            foreach (Vector3 origin in new[] { low, high })
            {
                if (Physics.SphereCast(origin, radius, direction, out RaycastHit hit, length + skin, world, QueryTriggerInteraction.Ignore)
                    && hit.normal.y < minGroundNormalY && Vector3.Dot(hit.normal, direction) < 0f)
                {
                    float distance = Mathf.Max(0f, hit.distance - skin);
                    if (distance < allowed)
                    {
                        allowed = distance;
                        normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
                    }
                }
            }
            return allowed >= length ? move : direction * allowed;
        }
    }

    // Turns the model toward moveVector at turnSpeed (degrees a second); forward sets it at once.
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public float turnSpeed = 720f;
        public Transform targetTransform;
        public Animator modelAnimator;
        float yaw;

        public Vector3 forward
        {
            get { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f)
                {
                    yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                    Apply();
                }
            }
        }

        void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                float target = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                yaw = Mathf.MoveTowardsAngle(yaw, target, turnSpeed * Time.deltaTime);
            }
            Apply();
        }

        void Apply()
        {
            if (!targetTransform)
            {
                ModelLocator locator = GetComponent<ModelLocator>();
                targetTransform = locator ? (locator.modelBaseTransform ? locator.modelBaseTransform : locator.modelTransform) : null;
            }
            if (targetTransform)
            {
                targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }
    }
}

namespace KinematicCharacterController
{
    // The motor the character controller drives; here it only forwards to RoR2.CharacterMotor.
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public void ForceUnground(float time = 0.1f)
        {
            RoR2.CharacterMotor motor = GetComponent<RoR2.CharacterMotor>();
            if (motor)
            {
                motor.ungroundTimer = Mathf.Max(motor.ungroundTimer, time);
                motor.grounded = false;
            }
        }
    }
}
