// Stand-in for R2API's DamageAPI: modded damage types reserved and carried by attacks and damage infos (plain C#).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType
        {
        }

        static int reserved;
        static readonly ConditionalWeakTable<BlastAttack, HashSet<ModdedDamageType>> blastTypes = new ConditionalWeakTable<BlastAttack, HashSet<ModdedDamageType>>();
        static readonly ConditionalWeakTable<DamageInfo, HashSet<ModdedDamageType>> damageInfoTypes = new ConditionalWeakTable<DamageInfo, HashSet<ModdedDamageType>>();
        // The blast whose hits are being dealt (top); null while a hit is being taken, so damage
        // dealt from inside that hit is not counted as the blast's.
        static readonly Stack<BlastAttack> firing = new Stack<BlastAttack>();

        static DamageAPI()
        {
            On.RoR2.BlastAttack.Fire += (orig, self) =>
            {
                firing.Push(self);
                try
                {
                    return orig(self);
                }
                finally
                {
                    firing.Pop();
                }
            };
            On.RoR2.HealthComponent.TakeDamage += (orig, self, damageInfo) =>
            {
                if (firing.Count == 0 || firing.Peek() == null || damageInfo == null)
                {
                    orig(self, damageInfo);
                    return;
                }
                if (blastTypes.TryGetValue(firing.Peek(), out var types))
                {
                    damageInfoTypes.GetOrCreateValue(damageInfo).UnionWith(types);
                }
                firing.Push(null);
                try
                {
                    orig(self, damageInfo);
                }
                finally
                {
                    firing.Pop();
                }
            };
        }

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;

        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType type) => blastTypes.GetOrCreateValue(blastAttack).Add(type);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type)
            => damageInfo != null && damageInfoTypes.TryGetValue(damageInfo, out var types) && types.Contains(type);
    }
}
