// Stand-in for R2API's RecalculateStatsAPI: stat changes gathered from handlers and applied after the game's own stat recalculation (plain C#).
using System;
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs : EventArgs
        {
            public float healthMultAdd;
            public float damageMultAdd;
            public float moveSpeedMultAdd;
            /// <summary>While above zero the body cannot move.</summary>
            public int moveSpeedRootCount;
            public float jumpCountMult = 1f;
            public float armorAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        static RecalculateStatsAPI()
        {
            On.RoR2.CharacterBody.RecalculateStats += OnRecalculateStats;
        }

        static void OnRecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (GetStatCoefficients == null || !self)
            {
                return;
            }
            var args = new StatHookEventArgs();
            GetStatCoefficients(self, args);

            // The game then keeps health within the new maximum (and adds any rise).
            self.maxHealth *= 1f + args.healthMultAdd;
            self.damage *= 1f + args.damageMultAdd;
            self.moveSpeed = args.moveSpeedRootCount > 0 ? 0f : self.moveSpeed * (1f + args.moveSpeedMultAdd);
            self.maxJumpCount = (int)(self.maxJumpCount * args.jumpCountMult);
            self.armor += args.armorAdd;
        }
    }
}
