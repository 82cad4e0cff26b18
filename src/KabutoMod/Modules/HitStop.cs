using System;
using RoR2;
using UnityEngine;

namespace KabutoMod.Modules
{
    // The brief freeze of a picked body's animation when one of its hits lands, so blows read
    // as landing. Sits on the model beside its Animator while a freeze is on.
    public class HitStop : MonoBehaviour
    {
        const float duration = 0.06f;

        static Func<CharacterBody, bool> picks;

        Animator animator;
        float resumeSpeed = 1f;
        float until;
        bool frozen;

        public static void Init(Func<CharacterBody, bool> predicate)
        {
            picks = predicate;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        static void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody attacker = report?.attackerBody;
            if (!attacker || picks == null || !picks(attacker) || report.victimBody == attacker) return;
            // Damage over time and hits with no proc coefficient are not blows.
            if (report.damageInfo == null || report.damageInfo.procCoefficient <= 0f
                || (report.damageInfo.damageType.damageType & DamageType.DoT) != 0) return;
            Transform model = attacker.modelLocator ? attacker.modelLocator.modelTransform : null;
            Animator animator = model ? model.GetComponent<Animator>() : null;
            if (!animator) return;
            HitStop stop = animator.GetComponent<HitStop>();
            if (!stop) stop = animator.gameObject.AddComponent<HitStop>();
            stop.Freeze(animator);
        }

        // Several hits landing together freeze once; a later hit stretches the freeze.
        void Freeze(Animator target)
        {
            if (!frozen)
            {
                animator = target;
                resumeSpeed = target.speed;
                target.speed = 0f;
                frozen = true;
            }
            until = Time.time + duration;
        }

        void Update()
        {
            if (frozen && Time.time >= until) Resume();
        }

        void OnDisable()
        {
            if (frozen) Resume();
        }

        void Resume()
        {
            frozen = false;
            if (animator) animator.speed = resumeSpeed;
        }
    }
}
