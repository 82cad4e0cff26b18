/*
 * Drives a HakugekiPath in real time and detonates at its end. Each physics tick adds its duration
 * to clock and runs as many 1/60 s path steps as fit, so the path advances at its own rate
 * whatever the physics rate is. Once the path reports over, it fires one stunning blast and a
 * camera shake at the orbit center, then destroys itself. It also destroys itself, without a
 * blast, if the attacker is gone or path is unset.
 */
using KabutoMod.Survivors.Kabuto;
using RoR2;
using R2API;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    public class HakugekiStrike : MonoBehaviour
    {
        public HakugekiPath path;
        public GameObject attacker;
        public TeamIndex team;
        public float damage;
        public bool crit;

        float clock;

        void FixedUpdate()
        {
            if (!attacker || path == null)
            {
                Destroy(gameObject);
                return;
            }
            clock += Time.fixedDeltaTime;
            // With a 0.02 s physics step this runs one path step on most ticks and two on some.
            // Leftover time carries over in clock.
            while (clock >= HakugekiPath.dt && !path.over)
            {
                clock -= HakugekiPath.dt;
                path.Step();
            }
            if (!path.over) return;
            // No falloff means every hit inside roarRadius takes full damage.
            BlastAttack blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = path.center,
                radius = KabutoStaticValues.roarRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage,
                baseForce = 0f,
                crit = crit,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special),
                procCoefficient = 1f,
            };
            DamageAPI.AddModdedDamageType(blast, KabutoDamage.roar);
            blast.Fire();
            ShakeEmitter.CreateSimpleShakeEmitter(path.center, new Wave
            {
                amplitude = 2.5f,
                frequency = 25f,
                cycleOffset = 0f,
            }, 0.3f, 45f, true);
            Destroy(gameObject);
        }
    }
}
