// Stand-in for the bonds library KizunaMod: its test command, which brings a partner to the player's side.
using System;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    internal static class KizunaCommands
    {
        // "kizuna_test kabuto" (or "KabutoBody"): an AI ally of that character beside the player.
        [ConCommand(commandName = "kizuna_test", flags = ConVarFlags.ExecuteOnServer,
            helpText = "kizuna_test <character>: an AI partner of that character beside the player")]
        private static void Test(ConCommandArgs args)
        {
            string wanted = args.Count > 0 ? args[0] : "";
            string character = null;
            foreach (SurvivorDef survivor in SurvivorCatalog.allSurvivorDefs)
            {
                string name = survivor && survivor.bodyPrefab ? Kizuna.NameOf(survivor.bodyPrefab.name) : null;
                if (name != null && (string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, wanted + "Body", StringComparison.OrdinalIgnoreCase)))
                    character = name;
            }
            GameObject prefab = Kizuna.OwnMasterPrefab(character);
            if (!prefab)
            {
                Debug.Log(character == null ? "kizuna_test: no character " + wanted : "kizuna_test: no master registered for " + character);
                return;
            }
            CharacterBody player = null;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
                if (master && master.playerCharacterMasterController && master.GetBody())
                {
                    player = master.GetBody();
                    break;
                }
            Vector3 at = player ? player.footPosition + player.transform.right * 3f : Vector3.zero;
            CharacterMaster ally = new MasterSummon
            {
                masterPrefab = prefab,
                position = at,
                rotation = player ? player.transform.rotation : Quaternion.identity,
                teamIndexOverride = player ? Kizuna.TeamOf(player) : TeamIndex.Player,
                ignoreTeamMemberLimit = true
            }.Perform();
            Debug.Log(ally ? "kizuna_test: " + character + " at " + at : "kizuna_test: " + character + " could not be spawned");
        }
    }
}
