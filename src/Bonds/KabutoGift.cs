/*
 * Revives, once per stage, a dead ally out of lives on Kabuto's team, and weakens each revived
 * body. Init must run once to hook both the stage reset and the stat cost. Fallen picks a
 * candidate and Revive respawns it. Both run only on the server and share the set of masters
 * already revived this stage. A console command can kill an AI ally or make an AI Kabuto cast, to
 * try the whole path.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using KabutoMod.Survivors.Kabuto.Components;
using KizunaMod;

namespace KabutoMod.Survivors.Kabuto.Bonds
{
    // Kabuto's part in Kizuna: an ally bonded to him who has died while he
    // lives is brought back by his Edo Tensei, once a stage.
    public static class KabutoGift
    {
        // What being brought back costs: a quarter of health and of damage.
        public const float healthLost = 0.25f;
        public const float damageLost = 0.25f;

        // One revival each, stage by stage.
        private static readonly HashSet<CharacterMaster> revivedThisStage = new HashSet<CharacterMaster>();

        // The stage's reset, and the cost on the revived.
        public static void Init()
        {
            // Clearing at each server stage start lets a master be revived again on the next
            // stage; without it each master would get one revival for the whole run.
            Stage.onServerStageBegin += stage => revivedThisStage.Clear();
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                // The buff is checked for null before HasBuff, in case it was never set up.
                if (body && KabutoBuffs.revivedBuff && body.HasBuff(KabutoBuffs.revivedBuff))
                {
                    // The multipliers add onto a base of 1, so with nothing else changing them the
                    // revived body keeps 1 - 0.25 = 0.75 of its health and damage.
                    args.healthMultAdd -= healthLost;
                    args.damageMultAdd -= damageLost;
                }
            };
        }

        // A fallen ally on his team, still connected, not yet brought back
        // this stage and out of lives; null when there is none.
        public static CharacterMaster Fallen(CharacterBody kabuto)
        {
            if (!NetworkServer.active || !KizunaGifts.IsPerson(kabuto))
            {
                return null;
            }
            // With no team component the player team is assumed.
            TeamIndex team = kabuto.teamComponent ? kabuto.teamComponent.teamIndex : TeamIndex.Player;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                // Skips Kabuto's own master, non-persons, other teams, anyone revived this stage
                // and anyone opted out.
                if (!master || master == kabuto.master || !Kizuna.IsPerson(master)
                    || master.teamIndex != team || revivedThisStage.Contains(master)
                    || KizunaGifts.OptedOut(master))
                {
                    continue;
                }
                PlayerCharacterMasterController player = master.playerCharacterMasterController;
                // Disconnected players are skipped; AI masters have no controller and pass.
                if (player && !player.isConnected)
                {
                    continue;
                }
                CharacterBody body = master.GetBody();
                // A live body means this master has not fallen.
                if (body && body.healthComponent && body.healthComponent.alive)
                {
                    continue;
                }
                // The first match in list order is returned; a dead master that still has lives
                // left is not.
                if (master.IsDeadAndOutOfLivesServer())
                {
                    return master;
                }
            }
            return null;
        }

        // Brings the fallen back where given, marked with the cost.
        public static void Revive(CharacterBody kabuto, CharacterMaster master, Vector3 position, Quaternion rotation)
        {
            // Rechecks the server, the stage set and the out-of-lives state, since these can
            // change after Fallen; team and opt-out are not checked again.
            if (!NetworkServer.active || !master || !kabuto
                || revivedThisStage.Contains(master) || !master.IsDeadAndOutOfLivesServer())
            {
                return;
            }
            // Marked before Respawn, so a failed respawn still uses up this master's revival for
            // the stage.
            revivedThisStage.Add(master);

            CharacterBody body = master.Respawn(position, rotation, true);
            if (!body)
            {
                Log.Warning("[KabutoGift] " + master.name + " couldn't be brought back");
                return;
            }
            // This buff is what the stat hook in Init looks for to apply the cost.
            body.AddBuff(KabutoBuffs.revivedBuff);

            if (KabutoAssets.paperEffect)
            {
                EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData
                {
                    origin = position + Vector3.up,
                    scale = 1.6f,
                }, true);
            }
            Util.PlaySound(KabutoSounds.paper, body.gameObject);
            KizunaGifts.Give(kabuto, body, 12f);
            Log.Info($"[KabutoGift] {body.GetUserName()} ({BodyCatalog.GetBodyName(body.bodyIndex)}) brought back by the Edo Tensei at {position}");
        }

        // For testing: "kill" kills an AI ally, otherwise the AI Kabuto casts.
        [ConCommand(commandName = "kabuto_gift", flags = ConVarFlags.ExecuteOnServer,
            helpText = "kabuto_gift: the ally Kabuto casts his Edo Tensei, to test his gift")]
        private static void LabCommand(ConCommandArgs args)
        {
            if (args.Count > 0 && args[0] == "kill")
            {
                foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
                {
                    CharacterBody body = master ? master.GetBody() : null;
                    // Takes the first AI person with a body, on any team.
                    if (body && !master.playerCharacterMasterController && Kizuna.IsPerson(master))
                    {
                        // Cleared before the kill so the master is kept after its body dies and
                        // Fallen can still find it.
                        master.destroyOnBodyDeath = false;
                        body.healthComponent.Suicide(null, null, default(DamageTypeCombo));
                        Debug.Log("kabuto_gift: " + body.name + " killed");
                        return;
                    }
                }
                Debug.Log("kabuto_gift: no ally to kill");
                return;
            }

            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                CharacterBody body = master ? master.GetBody() : null;
                // Casts from the first AI master whose body is named KabutoBody.
                if (body && !master.playerCharacterMasterController && Kizuna.CharacterOf(body) == "KabutoBody")
                {
                    EdoTensei.Cast(body);
                    Debug.Log("kabuto_gift: Edo Tensei by the ally Kabuto");
                    return;
                }
            }
            Debug.Log("kabuto_gift: no ally Kabuto (kizuna_test kabuto)");
        }
    }
}
