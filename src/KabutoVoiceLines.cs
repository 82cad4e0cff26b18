/*
 * Holds the name of the voice sound bank and, for each situation, the event names as string
 * arrays. Lobby, Attack, Strike and Hurt list several variants; the rest list one.
 */
using R2API;

using UnityEngine;
using KabutoMod.Modules;
using RoR2;


namespace KabutoMod.Survivors.Kabuto
{
    public static class KabutoVoiceLines
    {
        /// <summary>
        /// Both are const, so resource is joined at compile time as "Kabuto_Voices.bnk" and follows
        /// any change to bank.
        /// </summary>
        public const string bank = "Kabuto_Voices";

        public const string resource = bank + ".bnk";


        /// <summary>
        /// readonly fixes only the array reference, so any code can still overwrite its elements.
        /// </summary>
        public static readonly string[] Lobby = { "Play_Kabuto_Lobby_0", "Play_Kabuto_Lobby_1", "Play_Kabuto_Lobby_2" };

        public static readonly string[] Attack = { "Play_Kabuto_Attack_0", "Play_Kabuto_Attack_1", "Play_Kabuto_Attack_2", "Play_Kabuto_Attack_3" };

        public static readonly string[] Strike = { "Play_Kabuto_Strike_0", "Play_Kabuto_Strike_1", "Play_Kabuto_Strike_2", "Play_Kabuto_Strike_3" };

        public static readonly string[] Summon = { "Play_Kabuto_Summon_0" };

        public static readonly string[] EdoTensei = { "Play_Kabuto_EdoTensei_0" };

        public static readonly string[] Transform = { "Play_Kabuto_Transform_0" };

        public static readonly string[] Bite = { "Play_Kabuto_Bite_0" };

        public static readonly string[] Shed = { "Play_Kabuto_Shed_0" };

        public static readonly string[] Roar = { "Play_Kabuto_Roar_0" };

        public static readonly string[] Intro = { "Play_Kabuto_Intro_0" };

        public static readonly string[] Hurt = { "Play_Kabuto_Hurt_0", "Play_Kabuto_Hurt_1" };

        public static readonly string[] Death = { "Play_Kabuto_Death_0" };
    }
}
