// Stand-in for the game's teams: TeamIndex, TeamMask, TeamComponent, TeamManager (who is an enemy), FriendlyFireManager (friendly fire off).
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2,
        Lunar = 3,
        Void = 4,
        Count = 5
    }

    public struct TeamMask
    {
        public byte a;

        public static readonly TeamMask none = default(TeamMask);
        public static readonly TeamMask all = new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };
        public static readonly TeamMask allButNeutral = new TeamMask { a = (byte)(all.a & ~1) };

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex);
        }

        /// <summary>Every team but the given one and the neutral team.</summary>
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = allButNeutral;
            mask.RemoveTeam(teamIndex);
            return mask;
        }

    }

    public class TeamComponent : MonoBehaviour
    {
        [SerializeField] private TeamIndex _teamIndex = TeamIndex.None;

        public CharacterBody body => GetComponent<CharacterBody>();

        public TeamIndex teamIndex
        {
            get { return _teamIndex; }
            set
            {
                // Here a team change only stores the new team and recalculates the body's stats.
                // The game's TeamComponent also keeps the static per-team member lists that
                // TeamComponent.GetTeamMembers reads, and this stub has none.
                if (_teamIndex == value) return;
                _teamIndex = value;
                if (body) body.RecalculateStats();
            }
        }

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamManager
    {
        public static bool IsTeamEnemy(TeamIndex teamA, TeamIndex teamB)
        {
            return teamA != teamB || teamA == TeamIndex.None;
        }
    }

    public static class FriendlyFireManager
    {
        /// <summary>Friendly fire is off: a hit proceeds only against another team (or when a side has no team).</summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam)
        {
            if (!victim) return false;
            TeamIndex victimTeam = victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamComponent.GetObjectTeam(victim.gameObject);
            return TeamManager.IsTeamEnemy(victimTeam, attackerTeam) || victimTeam == TeamIndex.None;
        }

        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam)
        {
            return ShouldDirectHitProceed(victim, attackerTeam);
        }
    }
}
