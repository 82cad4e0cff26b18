// Stand-in for the bonds library KizunaMod: marks that a move's hits carry (its nature, or being a bond's echo).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace KizunaMod
{
    public static class KizunaMarks
    {
        // A wind-natured move's hit (Sage Naruto's arts).
        public const string wind = "wind";
        // A hit made by a bond itself (KizunaKit.Strike/Blast), which sets off no bond.
        internal const string echo = "echo";

        private static readonly ConditionalWeakTable<DamageInfo, HashSet<string>> hits = new ConditionalWeakTable<DamageInfo, HashSet<string>>();
        private static readonly ConditionalWeakTable<BlastAttack, HashSet<string>> blasts = new ConditionalWeakTable<BlastAttack, HashSet<string>>();
        // The marks of the blasts being fired right now, innermost last.
        private static readonly List<HashSet<string>> firing = new List<HashSet<string>>();
        private static bool hooked;

        public static void Add(DamageInfo damage, string mark)
        {
            if (damage != null && mark != null) hits.GetOrCreateValue(damage).Add(mark);
        }

        // A blast's marks reach the DamageInfo of each of its hits.
        public static void Add(BlastAttack blast, string mark)
        {
            if (blast == null || mark == null) return;
            Hook();
            blasts.GetOrCreateValue(blast).Add(mark);
        }

        public static bool Has(DamageInfo damage, string mark)
        {
            return damage != null && mark != null && hits.TryGetValue(damage, out HashSet<string> set) && set.Contains(mark);
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            On.RoR2.BlastAttack.Fire += (orig, self) =>
            {
                if (!blasts.TryGetValue(self, out HashSet<string> marks)) return orig(self);
                firing.Add(marks);
                try
                {
                    return orig(self);
                }
                finally
                {
                    firing.RemoveAt(firing.Count - 1);
                }
            };
            On.RoR2.HealthComponent.TakeDamage += (orig, self, damage) =>
            {
                if (firing.Count > 0 && damage != null)
                    hits.GetOrCreateValue(damage).UnionWith(firing[firing.Count - 1]);
                orig(self, damage);
            };
        }
    }
}
