using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Mark Target's mark, and the choice of which enemy to go for.
    /// </summary>
    public static class Command
    {
        /// <summary>Marks a living <paramref name="victim"/> for four seconds, on the server.</summary>
        public static void Mark(CharacterBody victim)
        {
            // Client calls, and dead or missing bodies, mark nothing.
            if (!NetworkServer.active || !victim || !victim.healthComponent || !victim.healthComponent.alive)
            {
                return;
            }
            victim.AddTimedBuff(KabutoBuffs.markBuff, KabutoStaticValues.markDuration);
        }

        public static bool Marked(CharacterBody body)
        {
            // Also false while the mark buff is not set up.
            return body && KabutoBuffs.markBuff && body.HasBuff(KabutoBuffs.markBuff);
        }

        /// <summary>
        /// The enemy to go for inside a sphere: bosses and elites first if
        /// asked, a marked target ahead of an equal one, then the closest.
        /// </summary>
        public static HurtBox Pick(TeamIndex team, Vector3 point, float radius, bool strongFirst = false)
        {
            List<HurtBox> candidates = Targets.Near(team, point, radius);
            HurtBox best = null;
            int bestWeight = -1;
            float bestDistance = float.MaxValue;
            foreach (HurtBox box in candidates)
            {
                CharacterBody body = box.healthComponent ? box.healthComponent.body : null;
                if (!body)
                {
                    continue;
                }

                int weight = 0;
                if (strongFirst)
                {
                    // Bosses weigh 4 and elites 2, so a mark (+1) never lifts an elite over a
                    // boss: a marked elite at 3 loses to a boss at 4. Without strongFirst, any
                    // marked target beats any unmarked one, whatever the distance.
                    weight = body.isChampion || body.isBoss ? 4 : body.isElite ? 2 : 0;
                }
                if (Marked(body))
                {
                    weight++;
                }

                // Squared distance to the hurtbox, used only to settle equal weights.
                float distance = (box.transform.position - point).sqrMagnitude;
                if (weight > bestWeight || (weight == bestWeight && distance < bestDistance))
                {
                    best = box;
                    bestWeight = weight;
                    bestDistance = distance;
                }
            }
            // Null when nothing is in range.
            return best;
        }
    }
}
