/*
 * Reserves the survivor's six modded damage types and turns a DamageInfo into a short attack
 * label. Tag checks the types in a fixed order, and falls back to naming a reanimated attacker.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto
{
    public static class KabutoDamage
    {
        public static DamageAPI.ModdedDamageType trap;
        public static DamageAPI.ModdedDamageType guard;
        public static DamageAPI.ModdedDamageType coffin;
        public static DamageAPI.ModdedDamageType bite;
        public static DamageAPI.ModdedDamageType skin;
        public static DamageAPI.ModdedDamageType roar;

        public static void Init()
        {
            // Each call reserves a separate type, so the six fields are distinct; Is and Tag must
            // only run after Init.
            trap = DamageAPI.ReserveDamageType();
            guard = DamageAPI.ReserveDamageType();
            coffin = DamageAPI.ReserveDamageType();
            bite = DamageAPI.ReserveDamageType();
            skin = DamageAPI.ReserveDamageType();
            roar = DamageAPI.ReserveDamageType();
        }

        /// <summary>
        /// A null damageInfo counts as no match, so Tag(null) goes through every check and returns
        /// null.
        /// </summary>
        public static bool Is(DamageInfo damageInfo, DamageAPI.ModdedDamageType type)
            => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, type);

        // A short name for the attack, or null for ordinary damage.
        public static string Tag(DamageInfo damageInfo)
        {
            // The first match wins: damage tagged with both trap and bite returns "Buried snake".
            if (Is(damageInfo, trap)) return "Buried snake";
            if (Is(damageInfo, guard)) return "ANBU guard";
            if (Is(damageInfo, coffin)) return "Coffin";
            if (Is(damageInfo, bite)) return "Snake bite";
            if (Is(damageInfo, skin)) return "Shed skin";
            if (Is(damageInfo, roar)) return "White Rage";

            // The fallback applies only when the attacker has a CharacterBody carrying the
            // reanimated buff, and only after that buff has been created. For example, a
            // reanimated body whose catalog name is X is labelled "Reanimated X".
            if (damageInfo?.attacker && damageInfo.attacker.GetComponent<CharacterBody>() is CharacterBody body
                && body && KabutoBuffs.reanimatedBuff && body.HasBuff(KabutoBuffs.reanimatedBuff))
                return $"Reanimated {BodyCatalog.GetBodyName(body.bodyIndex)}";

            return null;
        }
    }
}
