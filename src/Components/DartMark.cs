using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Marks whoever the dart lands in, as long as they are not on the dart's
    /// team - so a miss simply marks nothing.
    /// </summary>
    public class DartMark : MonoBehaviour, IProjectileImpactBehavior
    {
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Server only; an impact with no collider marks nothing.
            if (!NetworkServer.active || !impactInfo.collider)
            {
                return;
            }

            HurtBox hit = impactInfo.collider.GetComponent<HurtBox>();
            CharacterBody victim = hit && hit.healthComponent ? hit.healthComponent.body : null;
            ProjectileController controller = GetComponent<ProjectileController>();
            // Without a controller or team filter, the dart counts as the player team.
            TeamIndex team = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.Player;
            // Bodies without a team component, or on the dart's team, are skipped. Command.Mark
            // still rejects dead ones.
            if (victim && victim.teamComponent && victim.teamComponent.teamIndex != team)
            {
                Command.Mark(victim);
            }
        }
    }
}
