// Stand-in for the game's MonoMod-generated On.RoR2.* hook events (combat and body hooks; On.RoR2.UI is elsewhere).
using System;

namespace On.RoR2
{
    /// <summary>Builds a hook chain: the hook added last runs first, each one's orig leads to the one added before it, down to the original.</summary>
    internal static class HookChain
    {
        public static TOrig Build<TOrig>(Delegate hooks, TOrig original, Func<Delegate, TOrig, TOrig> wrap) where TOrig : Delegate
        {
            TOrig chain = original;
            if (hooks != null)
            {
                foreach (Delegate hook in hooks.GetInvocationList())
                {
                    chain = wrap(hook, chain);
                }
            }
            return chain;
        }
    }

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;

        public delegate void orig_OnBuffFirstStackGained(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public static event hook_OnBuffFirstStackGained OnBuffFirstStackGained;

        internal static void CallRecalculateStats(global::RoR2.CharacterBody self, orig_RecalculateStats original)
        {
            HookChain.Build(RecalculateStats, original, (h, next) => s => ((hook_RecalculateStats)h)(next, s))(self);
        }

        internal static void CallOnBuffFirstStackGained(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, orig_OnBuffFirstStackGained original)
        {
            HookChain.Build(OnBuffFirstStackGained, original, (h, next) => (s, b) => ((hook_OnBuffFirstStackGained)h)(next, s, b))(self, buffDef);
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;

        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamageProcess TakeDamageProcess;

        internal static void CallTakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage original)
        {
            HookChain.Build(TakeDamage, original, (h, next) => (s, d) => ((hook_TakeDamage)h)(next, s, d))(self, damageInfo);
        }

        internal static void CallTakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamageProcess original)
        {
            HookChain.Build(TakeDamageProcess, original, (h, next) => (s, d) => ((hook_TakeDamageProcess)h)(next, s, d))(self, damageInfo);
        }
    }

    public static class BlastAttack
    {
        public delegate global::RoR2.BlastAttack.Result orig_Fire(global::RoR2.BlastAttack self);
        public delegate global::RoR2.BlastAttack.Result hook_Fire(orig_Fire orig, global::RoR2.BlastAttack self);
        public static event hook_Fire Fire;

        internal static global::RoR2.BlastAttack.Result CallFire(global::RoR2.BlastAttack self, orig_Fire original)
        {
            return HookChain.Build(Fire, original, (h, next) => s => ((hook_Fire)h)(next, s))(self);
        }
    }
}
