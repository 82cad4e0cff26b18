/*
 * Turns an effect's start and origin into one snake that lashes from start toward origin along a
 * curved path and quickly pulls back. The effect's scale sets the thickness, with 0.4 when it is
 * not positive. Effects without data, or spanning under 0.5 units, spawn nothing.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    public class WhipLook : MonoBehaviour
    {
        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            if (!effect || effect.effectData == null) return;
            Vector3 target = effect.effectData.origin;
            Vector3 from = effect.effectData.start;
            float thickness = effect.effectData.scale > 0f ? effect.effectData.scale : 0.4f;
            Vector3 delta = target - from;
            float length = delta.magnitude;
            if (length < 0.5f) return;
            Vector3 heading = delta / length;
            Vector3 cross = Vector3.Cross(Vector3.up, heading);
            cross = cross.sqrMagnitude > 0.01f ? cross.normalized : Vector3.right;
            // cross is a horizontal side direction, or world right for a vertical span. outward is
            // perpendicular to it and the heading, so for a level span it points straight up.
            Vector3 outward = Vector3.Cross(heading, cross).normalized;
            // The spine starts 0.9 behind and 0.3 below start, then bulges outward and to
            // alternating sides. On a 10-unit span the first bend sits 3 along, 1.8 outward and
            // 1.2 to the side.
            List<Vector3> spine = new List<Vector3>
            {
                from - heading * 0.9f + Vector3.down * 0.3f,
                from - heading * 0.35f,
                from,
                from + heading * length * 0.3f + outward * length * 0.18f + cross * length * 0.12f,
                from + heading * length * 0.65f + outward * length * 0.12f - cross * length * 0.1f,
                target + outward * 0.3f,
            };
            List<Vector3> hints = new List<Vector3>();
            foreach (Vector3 point in spine) hints.Add(outward);
            // With start as the exit and no delay, the head emerges at once over whipTime. It
            // starts retracting 0.24 s after spawn and takes 0.2 s to do so.
            PoseSnake.Create(spine, hints, from, thickness, 0f, 45f, Random.value,
                KabutoStaticValues.whipTime, 0.2f, 0.24f);
        }
    }
}
