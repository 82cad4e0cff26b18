/*
 * Turns an effect's origin and start into several snake bites. The snakes burst from the ground
 * around the origin and strike a point just above it. Bites are spaced 90 degrees apart and
 * staggered by nestBiteGap, and each hole gets a dust puff timed to its snake. Without effect
 * data, it aims at its own position from one unit behind.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    public class NestLook : MonoBehaviour
    {
        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            Vector3 target = effect && effect.effectData != null
                ? effect.effectData.origin : transform.position;
            Vector3 from = effect && effect.effectData != null
                ? effect.effectData.start : target + Vector3.back;
            Vector3 toward = target - from;
            toward.y = 0f;
            toward = toward.sqrMagnitude > 0.01f ? toward.normalized : Vector3.forward;
            for (int index = 0; index < KabutoStaticValues.nestBites; index++)
            {
                // -toward rotated by 180 degrees is toward itself, so bite 0 sits 25 degrees off
                // the start-to-origin direction, beyond the origin. Each later bite steps a
                // further 90 degrees.
                Vector3 away = Quaternion.AngleAxis(180f + index * 90f + 25f, Vector3.up) * -toward;
                Vector3 hole = Targets.Ground(target + away * KabutoStaticValues.nestRing, 6f);
                Vector3 center = target + Vector3.up * 0.6f;
                // The spine rises from 3 units underground and arcs over a peak 4.8 above a point
                // 35% of the way to the center, then drops to 0.6 above the origin.
                Vector3 peak = Vector3.Lerp(hole, center, 0.35f) + Vector3.up * 4.8f;
                List<Vector3> spine = new List<Vector3>
                {
                    hole - Vector3.up * 3f,
                    hole - Vector3.up * 1.2f,
                    hole + Vector3.up * 0.4f,
                    Vector3.Lerp(hole, peak, 0.6f) + away * 0.4f,
                    peak,
                    Vector3.Lerp(peak, center, 0.6f) + Vector3.up * 0.3f,
                    center,
                };
                List<Vector3> hints = new List<Vector3>();
                foreach (Vector3 point in spine) hints.Add(away);
                // Subtracting nestStrikeTime, which PoseSnake also uses as its emerge time, makes
                // bite i finish emerging at nestFirstBite plus i gaps. A negative delay means the
                // snake starts partly out.
                float delay = KabutoStaticValues.nestFirstBite - KabutoStaticValues.nestStrikeTime + index * KabutoStaticValues.nestBiteGap;
                PoseSnake.Create(spine, hints, hole, 0.75f, delay, 40f, index * 0.37f,
                    KabutoStaticValues.nestStrikeTime, 0.3f, 0.57f);
                if (KabutoAssets.dustEffect)
                {
                    Later.Do(Mathf.Max(0f, delay), () => EffectManager.SpawnEffect(KabutoAssets.dustEffect,
                        new EffectData { origin = hole, scale = 1.1f }, false));
                }
            }
        }
    }
}
