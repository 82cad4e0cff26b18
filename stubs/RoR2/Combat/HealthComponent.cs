// Stand-in for the game's HealthComponent: health and barrier, damage through the On hook chains, healing, regen and death.
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public float barrier;

        private CharacterBody _body;
        private float knownFullHealth;
        private bool deathHandled;

        public CharacterBody body => _body ? _body : (_body = GetComponent<CharacterBody>());
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        /// <summary>
        /// This stub has no shield; in the game the full combined health, and so the barrier cap,
        /// also counts full shield.
        /// </summary>
        public float fullBarrier => fullCombinedHealth;
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        /// <summary>Max health changed: a rise adds the difference, and health stays within the new cap.</summary>
        internal void OnStatsChanged()
        {
            float full = fullHealth;
            if (alive && full > knownFullHealth) health += full - knownFullHealth;
            health = Mathf.Min(health, full);
            barrier = Mathf.Min(barrier, fullBarrier);
            knownFullHealth = full;
        }

        private void Awake()
        {
            // A body whose stats came first (its health component added after it) starts full too.
            if (body && health <= 0f && !deathHandled)
            {
                health = fullHealth;
                knownFullHealth = fullHealth;
            }
        }

        private void FixedUpdate()
        {
            if (!alive) return;
            float dt = Time.fixedDeltaTime;
            if (body && body.regen > 0f) Heal(body.regen * dt, default(ProcChainMask), false);
            // Barrier wears off over 30 seconds.
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * dt);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            return health - before;
        }

        public void AddBarrier(float value)
        {
            if (!alive || value <= 0f) return;
            barrier = Mathf.Min(barrier + value, fullBarrier);
        }

        /// <summary>Runs the On.RoR2.HealthComponent.TakeDamage hook chain, whose original runs the TakeDamageProcess chain.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            // This stub does not check for the server; in the game TakeDamage logs a warning and
            // returns when it is not run on the server.
            On.RoR2.HealthComponent.CallTakeDamage(this, damageInfo, (self, info) => self.TakeDamageOrig(info));
        }

        private void TakeDamageOrig(DamageInfo damageInfo)
        {
            On.RoR2.HealthComponent.CallTakeDamageProcess(this, damageInfo, (self, info) => self.TakeDamageProcess(info));
        }

        private void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive || damageInfo.rejected) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                damageInfo.rejected = true;
                return;
            }
            float damage = damageInfo.damage;
            // In this stub a crit always doubles the damage; in the game it multiplies by the
            // attacker body's crit multiplier, which is 2 by default.
            if (damageInfo.crit) damage *= 2f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0 && body)
            {
                float armor = body.armor;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            damage = Mathf.Max(0f, damage);

            float before = combinedHealth;
            float rest = damage;
            float fromBarrier = Mathf.Min(barrier, rest);
            barrier -= fromBarrier;
            rest -= fromBarrier;
            health -= rest;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = Mathf.Min(1f, before);
            if (health < 0f) health = 0f;

            ApplyForce(damageInfo.force);
            if ((damageInfo.damageType.damageType & DamageType.Stun1s) != 0 && alive)
            {
                SetStateOnHurt stun = GetComponent<SetStateOnHurt>();
                if (stun) stun.SetStun(1f);
            }

            var report = new DamageReport(damageInfo, this, before - combinedHealth);
            GlobalEventManager.ServerDamageDealt(report);
            if (!alive) Die(report);
        }

        private void ApplyForce(Vector3 force)
        {
            if (force == Vector3.zero) return;
            CharacterMotor motor = body ? body.characterMotor : null;
            if (motor)
            {
                motor.ApplyForce(force, false, false);
                return;
            }
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody && !rigidbody.isKinematic) rigidbody.AddForce(force, ForceMode.Impulse);
        }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default(DamageTypeCombo))
        {
            if (!alive) return;
            var damageInfo = new DamageInfo
            {
                attacker = killerOverride,
                inflictor = inflictorOverride,
                damage = combinedHealth,
                position = transform.position,
                damageType = damageType,
                procCoefficient = 0f
            };
            damageInfo.damageType.damageType |= DamageType.BypassArmor;
            float before = combinedHealth;
            health = barrier = 0f;
            var report = new DamageReport(damageInfo, this, before);
            GlobalEventManager.ServerDamageDealt(report);
            Die(report);
        }

        private void Die(DamageReport report)
        {
            if (deathHandled) return;
            deathHandled = true;
            GlobalEventManager.CharacterDeath(report);
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            CharacterMaster master = body ? body.master : null;
            if (master) master.OnBodyDeath(body);
        }
    }
}
