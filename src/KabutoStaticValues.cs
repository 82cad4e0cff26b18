/*
 * Holds Kabuto's tuning numbers, grouped by ability: climbing, sacrifice, darts, traps, guards,
 * coffins and reanimated allies, the form gauge, form strikes and whip, nest, slither, shed skin
 * and roar. Being const, each value is compiled into any assembly that reads it, so changing one
 * means rebuilding those readers. Only the two per-hit arrays at the end are runtime fields,
 * because C# cannot declare a const array.
 */
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto {
    public static class KabutoStaticValues {
        public const float modelScale = 1.17f;

        public const float climbSpeedCoefficient = 1.25f;

        public const float climbWallDistance = 0.6f;

        public const float climbLedgeBoost = 9f;

        public const float sacrificeRange = 30f;

        public const float sacrificeLifetime = 15f;

        public const float sacrificeDamage = 0.1f;

        public const float dartDuration = 0.55f;

        public const float dartDamage = 2.2f;

        public const float dartSpeed = 90f;

        public const float dartRange = 40f;

        public const float dartProc = 1f;

        public const float dartAssist = 9f;

        public const float markDuration = 4f;

        public const float markBonus = 0.2f;

        public const float trapCooldown = 6f;
        public const int trapCharges = 2;

        public const float trapThrowSpeed = 60f;

        public const float trapAimRange = 60f;

        public const float trapThrowRadius = 0.2f;

        public const float trapFlightLifetime = 10f;

        /// <summary>
        /// trapThrowAt (0.2) lies inside trapThrowDuration (0.45), which leaves 0.25 of the throw
        /// after that point.
        /// </summary>
        public const float trapThrowDuration = 0.45f;
        public const float trapThrowAt = 0.2f;

        /// <summary>
        /// trapMax (4) is twice trapCharges (2).
        /// </summary>
        public const int trapMax = 4;

        public const float trapTriggerRadius = 6f;
        public const float trapDamage = 4f;
        public const float trapRootDuration = 1.5f;

        public const float trapRearm = 5f;

        public const float trapSnakeLength = 4.5f;

        public const float guardCooldown = 12f;

        public const int guardCount = 2;
        public const float guardLifetime = 8f;

        public const float guardSlashDamage = 1.5f;
        public const float guardSlashGap = 0.5f;
        public const float guardSlashRadius = 3f;
        public const float guardLunge = 8f;
        public const float guardSearch = 15f;
        public const float guardTauntRadius = 40f;
        public const float guardTauntGap = 0.4f;

        public const float guardHealthShare = 1.2f;

        public const float guardDashDistance = 11f;
        public const float guardDashTime = 0.3f;
        public const float guardInvulnerable = 1f;

        public const float guardSpeed = 0.4f;
        public const float guardSpeedDuration = 3.5f;

        public const float edoCooldown = 20f;

        public const float coffinDistance = 4f;
        public const float coffinAngle = 40f;
        public const float coffinRiseTime = 0.35f;

        public const float coffinDamage = 3f;

        public const float coffinRadius = 3f;
        public const float coffinOpenTime = 0.55f;

        public const float reanimatedOutTime = 0.75f;

        public const float reanimatedSearch = 45f;

        public const float reanimatedHold = 1.1f;
        public const float reanimatedJutsuMax = 4f;
        public const int reanimatedMaxCasts = 1;
        public const float reanimatedBrawl = 5f;
        public const float reanimatedReach = 6f;
        public const float reanimatedBrawlSearch = 30f;
        public const float reanimatedDamage = 1f;

        /// <summary>
        /// At drainPerSecond 5, a full gauge of 100 would take 100 / 5 = 20 seconds to empty. A
        /// gauge sitting at enterThreshold 25 would take 25 / 5 = 5 seconds.
        /// </summary>
        public const float gaugeMax = 100f;
        public const float enterThreshold = 25f;
        public const float drainPerSecond = 5f;

        public const float formPower = 2.27f;

        /// <summary>
        /// On the same units, one boss kill (15) equals seven and a half plain kills (2) or three
        /// elite kills (5). One Edo cast (12) is just under half of enterThreshold.
        /// </summary>
        public const float gaugePerTrap = 3f;

        public const float gaugePerGuards = 6f;
        public const float gaugePerEdo = 12f;
        public const float gaugePerKill = 2f;
        public const float gaugePerEliteKill = 5f;
        public const float gaugePerBossKill = 15f;
        public const float leftoverPerSacrifice = 5f;

        public const float petrifiedDuration = 3f;

        public const float enterDuration = 0.6f;
        public const float exitDuration = 0.35f;

        public const float formArmor = 20f;

        public const float energyLifetime = 20f;

        public const float biteHeal = 0.1f;

        public const int finisherHits = 3;
        public const float strikeReach = 6f;
        public const float airStrikeDamage = 1.6f;
        public const float airStrikeDuration = 0.45f;
        public const float whipTime = 0.12f;
        public const float whipRange = 16f;
        public const float whipCone = 90f;
        public const float whipCrosshairAngle = 35f;
        public const float whipChase = 8f;
        public const float whipRadius = 3.5f;

        public const float nestCooldown = 6f;

        public const int nestCharges = 2;

        public const float nestDuration = 0.55f;

        public const float nestRange = 40f;
        public const float nestRadius = 5f;
        public const float nestDamage = 1.25f;

        public const float nestFirstBite = 0.28f;
        public const float nestBiteGap = 0.12f;
        public const int nestBites = 4;
        public const float nestStrikeTime = 0.22f;
        /// <summary>
        /// nestCastAt (0.18) comes 0.10 before nestFirstBite (0.28).
        /// </summary>
        public const float nestCastAt = 0.18f;
        public const float nestRing = 3.2f;
        public const float slitherCooldown = 7f;
        public const float slitherDistance = 14f;
        public const float slitherDuration = 0.3f;

        public const float skinLifetime = 3f;
        public const float skinBurstDamage = 3f;
        public const float skinBurstRadius = 6f;

        public const float roarCooldown = 12f;
        public const float roarRange = 60f;
        public const float roarRadius = 15f;
        public const float roarDamage = 2.5f;
        public const float roarPerEnergy = 0.6f;
        public const int roarDragons = 3;
        public const float roarDuration = 1.1f;
        /// <summary>
        /// Spaced by roarLaunchGap 0.08, three launches starting at 0.42 would fall at 0.42, 0.50
        /// and 0.58, all well inside roarDuration 1.1.
        /// </summary>
        public const float roarLaunchAt = 0.42f;
        public const float roarLaunchGap = 0.08f;
        public const float dragonScale = 1.25f;

        /// <summary>
        /// Each array has three entries, matching finisherHits. Read side by side, the third hit
        /// pairs damage 1 with duration 0.75, and the second is the heaviest at 2 over 0.6. Being
        /// static readonly, only the references are fixed: the elements can still be overwritten at
        /// run time.
        /// </summary>
        public static readonly float[] strikeDamage = { 1.6f, 2f, 1f };
        public static readonly float[] strikeDuration = { 0.5f, 0.6f, 0.75f };
    }
}
