// Stand-in for the game's damage over time (DotController, InflictDotInfo) and stun on hurt (SetStateOnHurt).
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
    }

    /// <summary>Kept on the victim: each stack ticks its damage at its dot's interval until its time runs out.</summary>
    public class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            None = -1,
            Bleed,
            Burn,
            Count
        }

        public class DotDef
        {
            public float interval;
            public float damageCoefficient;
            public DamageColorIndex damageColorIndex;
        }

        private class DotStack
        {
            public DotIndex dotIndex;
            public GameObject attackerObject;
            public float timeLeft;
            public float tickTimer;
            public float damagePerTick;
        }

        private static readonly DotDef[] dotDefs =
        {
            new DotDef { interval = 0.25f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Bleed },
            new DotDef { interval = 0.2f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Item }
        };

        private readonly List<DotStack> stacks = new List<DotStack>();
        private HealthComponent victim;

        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            DotDef def = inflictDotInfo.dotIndex >= 0 && inflictDotInfo.dotIndex < DotIndex.Count ? dotDefs[(int)inflictDotInfo.dotIndex] : null;
            GameObject victimObject = inflictDotInfo.victimObject;
            HealthComponent health = victimObject ? victimObject.GetComponent<HealthComponent>() : null;
            if (def == null || !health || !health.alive || inflictDotInfo.duration <= 0f) return;
            DotController controller = victimObject.GetComponent<DotController>();
            // In this stub the controller is added to the victim itself; in the game each
            // DotController is its own networked object that keeps a reference to its victim.
            if (!controller) controller = victimObject.AddComponent<DotController>();
            CharacterBody attackerBody = inflictDotInfo.attackerObject ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>() : null;
            float attackerDamage = attackerBody ? attackerBody.damage : 0f;
            controller.stacks.Add(new DotStack
            {
                dotIndex = inflictDotInfo.dotIndex,
                attackerObject = inflictDotInfo.attackerObject,
                timeLeft = inflictDotInfo.duration,
                damagePerTick = attackerDamage * def.damageCoefficient * inflictDotInfo.damageMultiplier
            });
        }

        private void Awake()
        {
            victim = GetComponent<HealthComponent>();
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            for (int i = stacks.Count - 1; i >= 0; i--)
            {
                if (i >= stacks.Count) continue;
                DotStack stack = stacks[i];
                DotDef def = dotDefs[(int)stack.dotIndex];
                stack.timeLeft -= dt;
                stack.tickTimer += dt;
                if (stack.tickTimer >= def.interval)
                {
                    stack.tickTimer -= def.interval;
                    if (victim && victim.alive && stack.damagePerTick > 0f)
                    {
                        victim.TakeDamage(new DamageInfo
                        {
                            attacker = stack.attackerObject,
                            inflictor = stack.attackerObject,
                            damage = stack.damagePerTick,
                            position = victim.body ? victim.body.corePosition : transform.position,
                            damageType = DamageType.DoT,
                            damageColorIndex = def.damageColorIndex,
                            procCoefficient = 0f,
                            dotIndex = stack.dotIndex
                        });
                    }
                }
                if (stack.timeLeft <= 0f || !victim || !victim.alive) stacks.Remove(stack);
            }
            if (stacks.Count == 0) Destroy(this);
        }
    }

    /// <summary>Puts a hurt body's state machine into a stun state.</summary>
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;

        public static void SetStunOnObject(GameObject target, float duration)
        {
            SetStateOnHurt setStateOnHurt = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (setStateOnHurt) setStateOnHurt.SetStun(duration);
        }

        public void SetStun(float duration)
        {
            HealthComponent health = GetComponent<HealthComponent>();
            if (!canBeStunned || (health && !health.alive)) return;
            EntityStateMachine machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine) return;
            machine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            foreach (EntityStateMachine idle in idleStateMachine)
            {
                if (idle) idle.SetNextState(new Idle());
            }
        }
    }
}
