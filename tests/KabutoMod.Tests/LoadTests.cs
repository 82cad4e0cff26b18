// The mod's load (catalogs, texts), the character select's voice line, the survivor as an AI
// master, the damage meter, the hit stop and the voice lines, played through the example's session.
using System.Collections.Generic;
using System.Linq;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Components;
using KabutoMod.Survivors.Kabuto.SkillStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.SurvivorMannequins;
using UnityEngine;
using Xunit;

namespace KabutoMod.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// prefix starts every text token the mod registers, as the language tests check; survivor
        /// is the body name passed to Host.SpawnBody and BodyCatalog.FindBodyPrefab.
        /// </summary>
        const string prefix = KabutoSurvivor.KABUTO_PREFIX, survivor = KabutoExample.Session.survivor;

        /// <summary>
        /// The most recently added body; after a "spawn" command the tests take this to be the body
        /// just spawned.
        /// </summary>
        static CharacterBody Last() => CharacterBody.readOnlyInstancesList.Last();

        // The voice lines posted while the action runs.
        static List<string> Posted(System.Action act)
        {
            // The count is read before the action so only events posted during it are returned;
            // the filter then drops every sound that is not one of his voice lines.
            int from = AkSoundEngine.posted.Count;
            act();
            return AkSoundEngine.posted.Skip(from).Select(e => e.name).Where(e => e.StartsWith("Play_Kabuto_")).ToList();
        }

        // A hit from the attacker, armor bypassed.
        static void Strike(CharacterBody attacker, CharacterBody victim, float damage, float proc = 1f, DamageType flags = DamageType.Generic)
        {
            // BypassArmor is added to whatever flags are asked for, so the health lost follows the
            // given damage and the hurt-line fractions below hold as written.
            victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker.gameObject, inflictor = attacker.gameObject, damage = damage, position = victim.corePosition,
                procCoefficient = proc, damageType = new DamageTypeCombo { damageType = flags | DamageType.BypassArmor },
            });
        }

        // A blast of the attacker on the victim alone, carrying the modded type.
        static void Blast(CharacterBody attacker, CharacterBody victim, float damage, DamageAPI.ModdedDamageType type)
        {
            // With the attacker's own team, a half-metre radius and no falloff, only the victim is
            // caught and it takes the full base damage.
            var blast = new BlastAttack
            {
                attacker = attacker.gameObject, inflictor = attacker.gameObject, teamIndex = attacker.teamComponent.teamIndex,
                position = victim.corePosition, radius = 0.5f, falloffModel = BlastAttack.FalloffModel.None, baseDamage = damage,
                damageType = new DamageTypeCombo { damageType = DamageType.BypassArmor },
            };
            // The modded type must be on the blast before Fire, since the damage meter sorts the
            // hit by that tag (Snake bite for KabutoDamage.bite).
            blast.AddModdedDamageType(type);
            blast.Fire();
        }

        // ---- 1. the load --------------------------------------------------------------------

        [Fact]
        public void RunStartsAsTheRegisteredSurvivor_WithItsSkillsBuffsStatesProjectilesAndEffectsInTheCatalogs()
        {
            // Ready leaves the run started with him as the player body, as the screen's
            // run-started line checked below shows.
            var play = new Play().Ready();
            CharacterBody body = play.kabuto;
            Assert.Equal("QuaneniaKabutoBody", BodyCatalog.GetBodyName(body.bodyIndex));
            Assert.Contains("run started as QuaneniaKabutoBody", play.screen.ToString());

            GameObject prefab = BodyCatalog.GetBodyPrefab(body.bodyIndex);
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(prefab);
            Assert.Equal("KabutoDisplay", survivor.displayPrefab.name);
            Assert.Equal(prefix + "NAME", survivor.displayNameToken);
            // The AI master is found through the body's index, which links the body to the monster
            // master prefab registered for it.
            GameObject master = MasterCatalog.GetMasterPrefab(MasterCatalog.FindAiMasterIndexForBody(body.bodyIndex));
            Assert.Equal("QuaneniaKabutoMonsterMaster", master.name);

            // Four families, each with its skill, all catalogued; and the snake form's four
            SkillLocator skills = body.skillLocator;
            // Slot order is primary, secondary, utility, special, matching the order of the
            // expected skill names.
            GenericSkill[] slots = { skills.primary, skills.secondary, skills.utility, skills.special };
            Assert.Equal(new[] { "KabutoSnakesOfCommand", "KabutoHiddenSnakes", "KabutoShikabaneKuchiyose", "KabutoEdoTensei" },
                slots.Select(s => s.skillDef.skillName));
            // A negative catalog index would mean the skill family never reached the skill
            // catalog.
            Assert.All(slots, s => Assert.True(s.skillFamily.catalogIndex >= 0));
            // The snake form's four skills sit in no slot but must be catalogued too; the skill
            // name is the failure message, naming the missing one.
            Assert.All(slots.Select(s => s.skillDef).Concat(new[] { SnakeForm.strikes, SnakeForm.bite, SnakeForm.slither, SnakeForm.roar }),
                s => Assert.True(s.skillIndex >= 0, s.skillName));

            // Same, not Equal: looking a buff up by its name must return the very object the mod
            // holds, so no other def was registered under that name.
            foreach (BuffDef buff in new[] { KabutoBuffs.sacrificeBuff, KabutoBuffs.markBuff, KabutoBuffs.reanimatedBuff, KabutoBuffs.rootBuff,
                KabutoBuffs.guardRushBuff, KabutoBuffs.energyBuff, KabutoBuffs.petrifiedBuff, KabutoBuffs.revivedBuff, SnakeForm.formBuff })
                Assert.Same(buff, BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(buff.name)));

            foreach (System.Type state in new[] { typeof(KabutoMain), typeof(KabutoIntro), typeof(SnakeDarts), typeof(ThrowHiddenSnake),
                typeof(SummonGuards), typeof(EdoTenseiCast) })
                Assert.True(EntityStateCatalog.GetStateIndex(state) >= 0, state.Name);
            // The first state machine on the body is the main one, and it must already be in
            // KabutoMain once the run is ready.
            Assert.IsType<KabutoMain>(body.GetComponent<EntityStateMachine>().state);

            Assert.True(ProjectileCatalog.GetProjectileIndex(KabutoAssets.dartProjectile) >= 0);
            Assert.True(ProjectileCatalog.GetProjectileIndex(KabutoAssets.trapProjectile) >= 0);
            // EffectIndex.Invalid is what the catalog answers for a prefab it never registered.
            foreach (GameObject effect in new[] { KabutoAssets.paperEffect, KabutoAssets.coffinEffect, KabutoAssets.snakeStrikeEffect,
                KabutoAssets.dartHitEffect, KabutoAssets.biteHitEffect, KabutoAssets.transformEffect })
                Assert.NotEqual(EffectIndex.Invalid, EffectCatalog.FindEffectIndexFromPrefab(effect));
        }

        [Fact]
        public void LanguageCommand_SwitchesHisTextsBetweenEnglishAndSpanish()
        {
            var play = new Play().Ready();
            // Language is static and shared by all tests, so the finally puts English back even
            // when an assertion fails.
            try
            {
                // The print after the switch puts the command's echo on the screen, which is
                // checked next.
                play.Do("language es-419", "print");
                Assert.Contains("language es-419", play.screen.ToString());
                Assert.Equal("Serpientes de mando", RoR2.Language.GetString(prefix + "PRIMARY_NAME"));
                Assert.Equal("El heredero de la serpiente", RoR2.Language.GetString(prefix + "SUBTITLE"));
                // Switching back through the command, not the finally, shows the texts return to
                // English at run time.
                play.Do("language en");
                Assert.Equal("Snakes of Command", RoR2.Language.GetString(prefix + "PRIMARY_NAME"));
            }
            finally { RoR2.Language.SetCurrentLanguage("en"); }
        }

        // Both Spanish codes carry every text the English has, under the same keys
        [Fact]
        public void EverySurvivorAndSkillText_IsInEnglishAndInBothSpanishCodes()
        {
            var play = new Play().Ready();
            // The survivor def is reached through his body prefab, the same way the catalog test
            // finds it.
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(play.kabuto.bodyIndex));
            SkillLocator skills = play.kabuto.skillLocator;
            // Nine tokens from the survivor def, the body, the passive and the snake form; the
            // loop below adds a name and a description for each of the eight skills.
            var tokens = new List<string> { survivor.displayNameToken, survivor.descriptionToken, survivor.outroFlavorToken,
                survivor.mainEndingEscapeFailureFlavorToken, play.kabuto.subtitleNameToken,
                skills.passiveSkill.skillNameToken, skills.passiveSkill.skillDescriptionToken,
                SnakeForm.definition.nameToken, SnakeForm.definition.descriptionToken };
            foreach (SkillDef skill in new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillDef)
                .Concat(new[] { SnakeForm.strikes, SnakeForm.bite, SnakeForm.slither, SnakeForm.roar }))
                tokens.AddRange(new[] { skill.skillNameToken, skill.skillDescriptionToken });
            foreach (string token in tokens)
            {
                // Every token must carry the mod's prefix.
                Assert.StartsWith(prefix, token);
                // Each token is checked in all three codes, and the message names the language and
                // the token that is missing.
                foreach (string language in new[] { "en", "es-419", "es-ES" })
                    Assert.True(RoR2.Language.FindLanguageByName(language).TokenIsRegistered(token), language + " " + token);
            }
            // A Spanish description that equals the English one would mean English text was
            // registered under the Spanish key.
            Assert.NotEqual(RoR2.Language.GetString(prefix + "DESCRIPTION", "en"), RoR2.Language.GetString(prefix + "DESCRIPTION", "es-ES"));
        }

        // ---- 2. the character select ---------------------------------------------------------

        [Fact]
        public void CharacterSelect_ShowsHisDisplay_AndSaysALobbyLine()
        {
            // play is assigned inside the lambda so that constructing the Play, which opens the
            // character select, happens inside the window Posted listens to.
            Play play = null;
            List<string> said = Posted(() => play = new Play());
            Assert.Contains("character select: KabutoDisplay", play.screen.ToString());
            // Exactly one of his lines is posted, and it must be one of the lobby lines.
            Assert.Contains(Assert.Single(said), KabutoVoiceLines.Lobby);
        }

        // The line waits a quarter second past the show, is said once a showing, again when shown
        // anew, never for another player's pick, and is hushed when the model goes
        [Fact]
        public void LobbyLine_WaitsAQuarterSecond_OncePerShowing_OnlyForTheLocalPlayer()
        {
            // Not Ready: the session stays at the character select, and the test drives its own
            // mannequin slot.
            new Play();
            // A second slot controller whose pick is set by hand, standing in for a player's slot.
            var slot = new GameObject("OtherSlot").AddComponent<SurvivorMannequinSlotController>();
            try
            {
                SurvivorDef def = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab(survivor));
                // A network user counts as the local player's until isLocalPlayer is set false
                // below.
                slot.networkUser = new GameObject("Local").AddComponent<NetworkUser>();
                // 0.15 s is short of the quarter-second wait, so nothing may be said yet.
                List<string> early = Posted(() => { slot.currentSurvivorDef = def; Host.Advance(0.15f); });
                Assert.Empty(early);
                // At 0.45 s past the show the line has been said, exactly once.
                List<string> late = Posted(() => Host.Advance(0.3f));
                Assert.Contains(Assert.Single(late), KabutoVoiceLines.Lobby);
                // Half a second more brings no repeat while the same showing lasts.
                Assert.Empty(Posted(() => Host.Advance(0.5f)));

                // Hiding and showing the mannequin again counts as a new showing, so one more line
                // follows after 0.3 s.
                GameObject shown = slot.mannequinInstanceTransform.gameObject;
                Assert.Single(Posted(() => { shown.SetActive(false); shown.SetActive(true); Host.Advance(0.3f); }));
                // Only stops issued after this count are checked, so earlier stops do not match.
                int stops = AkSoundEngine.stoppedObjects.Count;
                shown.SetActive(false);
                // Hiding the model stops exactly one object, the voice child of the shown
                // mannequin.
                Assert.Same(shown.transform.Find(StormVoice.voiceObjectName).gameObject, AkSoundEngine.stoppedObjects.Skip(stops).Single());

                // The same survivor picked in a slot that is not the local player's brings no
                // line, even after 0.5 s.
                slot.networkUser.isLocalPlayer = false;
                Assert.Empty(Posted(() => { slot.currentSurvivorDef = def; Host.Advance(0.5f); }));
            }
            finally
            {
                // The network user lives on its own game object, so it is destroyed apart from the
                // slot; both go so no slot is left over for later tests.
                if (slot.networkUser) Object.DestroyImmediate(slot.networkUser.gameObject);
                Object.DestroyImmediate(slot.gameObject);
            }
        }

        // ---- 5. the survivor as an AI master ------------------------------------------------

        [Fact]
        public void AsAnAIMaster_HeUsesHisSkillsOnAnEnemyInReach()
        {
            // The enemy stands 20 m ahead, within his 35 m reach, and the AI survivor is spawned 4
            // m to the side on the player team.
            var play = new Play().Ready().Do("spawn normal 0 0 20");
            CharacterBody enemy = Last();
            CharacterMaster ai = Host.SpawnBody(survivor, new Vector3(4f, 0f, 0f), TeamIndex.Player);
            CharacterBody body = ai.GetBody();
            Assert.Equal("QuaneniaKabutoMonsterMaster", ai.name);
            play.Do("wait 4");
            // A special stock below the maximum shows the AI cast Edo Tensei within the 4 s.
            Assert.True(body.skillLocator.special.stock < body.skillLocator.special.maxStock);
            // Either outcome counts, since his skills may already have killed the enemy.
            Assert.True(enemy.healthComponent.health < enemy.healthComponent.fullHealth || !enemy.healthComponent.alive);
        }

        // Beyond the reach of every skill (35 m) he only closes in
        [Fact]
        public void AsAnAIMaster_OutOfReachHeOnlyChases()
        {
            // The enemy at z 80 and the AI at z -10 are 90 m apart, far past the 35 m reach.
            var play = new Play().Ready().Do("spawn normal 0 0 80");
            CharacterBody body = Host.SpawnBody(survivor, new Vector3(0f, 0f, -10f), TeamIndex.Player).GetBody();
            play.Do("wait 3");
            // Moving past z -5 shows he closed in by more than 5 m.
            Assert.True(body.transform.position.z > -5f, body.transform.position.ToString());
            SkillLocator s = body.skillLocator;
            // Full stocks on all four slots mean no skill was used.
            Assert.All(new[] { s.primary, s.secondary, s.utility, s.special }, skill => Assert.Equal(skill.maxStock, skill.stock));
            // SnakeDarts is the primary's state on the "Weapon" machine; being outside it shows he
            // is not firing the primary either.
            Assert.IsNotType<SnakeDarts>(EntityStateMachine.FindByCustomName(body.gameObject, "Weapon").state);
        }

        // ---- 6. the damage meter, the hit stop, the voice lines -------------------------------

        [Fact]
        public void DamageMeter_PrintsHisFightOnceItGoesQuiet()
        {
            // One primary at an enemy 10 m ahead; a second later the fight is not yet quiet, so no
            // meter line has been printed.
            var play = new Play().Ready().Do("spawn normal 0 0 10", "aim 0 1 10", "tap primary", "wait 1");
            Assert.DoesNotContain("[Kabuto meter]", play.session.TakeLog());
            // 5.5 s more is long enough of a lull for the meter to print.
            play.Do("wait 5.5");
            string log = play.session.TakeLog();
            // The line gives the total, the span with one decimal, damage per second, each tag
            // with its share, and the count of sacrifices; here all of it is direct.
            Assert.Matches(@"\[Kabuto meter\] \d+ damage in \d+\.\ds \(\d+/s\): direct \d+ \(100%\), sacrifices 0", log);
        }

        // Tallied by attack tag, a minion's hits for its owner, hits on himself left out; the run's
        // end prints what is still open, with the body note
        [Fact]
        public void DamageMeter_TalliesByTag_CountsMinionsForTheirOwner_AndLeavesOutSelfDamage()
        {
            // The boss is the target; the normal enemy 3 m away is turned into his minion.
            var play = new Play().Ready().Do("spawn boss 0 0 10", "spawn normal 3 0 0");
            CharacterBody boss = CharacterBody.readOnlyInstancesList.First(b => b.isBoss), minion = Last();
            // The owner and the team are both set, on the master and on the body's team component,
            // so the normal counts as his minion.
            minion.master.minionOwnership.SetOwner(play.kabuto.master);
            minion.master.teamIndex = minion.teamComponent.teamIndex = TeamIndex.Player;
            var dealt = new Dictionary<string, float>();
            GlobalEventManager.onServerDamageDealt += Count;
            // Count sorts hits the way the meter is expected to: hits on him first, then the
            // minion's, then by attack tag, with untagged hits as direct.
            void Count(DamageReport r)
            {
                string key = r.victimBody == play.kabuto ? "self" : r.attackerBody == minion ? "minion" : KabutoDamage.Tag(r.damageInfo) ?? "direct";
                dealt[key] = (dealt.TryGetValue(key, out float sum) ? sum : 0f) + r.damageDealt;
            }
            try
            {
                // 100 direct, a 300 bite blast and 50 from the minion on the boss; then two hits
                // on himself, one from the minion, which go under self and must stay out of the
                // line.
                Strike(play.kabuto, boss, 100f);
                Blast(play.kabuto, boss, 300f, KabutoDamage.bite);
                Strike(minion, boss, 50f);
                Strike(play.kabuto, play.kabuto, 10f);
                Strike(minion, play.kabuto, 10f);
                // Two sacrifice stacks make the line end with "sacrifices 2".
                play.kabuto.AddBuff(KabutoBuffs.sacrificeBuff);
                play.kabuto.AddBuff(KabutoBuffs.sacrificeBuff);
            }
            finally { GlobalEventManager.onServerDamageDealt -= Count; }
            // Damage on himself was dealt, yet total below leaves it out.
            Assert.True(dealt["self"] > 0f);
            float total = dealt["direct"] + dealt["Snake bite"] + dealt["minion"];
            // Ending the run prints the fight that is still open.
            Host.EndRun();
            string line = play.session.TakeLog().Split('\n').Single(l => l.Contains("[Kabuto meter]"));
            // Tags print largest first, then minions; shares are rounded to whole percents, e.g.
            // with 100, 300 and 50 dealt the total is 450 and the shares come to 67%, 22% and 11%.
            Assert.Contains($"] {total:0} damage in 1.0s ({total:0}/s): Snake bite {dealt["Snake bite"]:0} ({100f * dealt["Snake bite"] / total:0}%), "
                + $"direct {dealt["direct"]:0} ({100f * dealt["direct"] / total:0}%), minions {dealt["minion"]:0} ({100f * dealt["minion"] / total:0}%), sacrifices 2", line);
        }

        [Fact]
        public void HitStop_FreezesHisModelWhenHisDartLands_ThenResumes()
        {
            // An enemy 8 m ahead in the aim, so a dart fired by the primary lands within the
            // half-second waited below.
            var play = new Play().Ready().Do("spawn normal 0 0 8", "aim 0 1 8");
            Animator animator = play.kabuto.modelLocator.modelTransform.GetComponent<Animator>();
            var speeds = new List<float>();
            // Watch reads the animator speed at each of his hits, so a 0 here shows the freeze is
            // already on when the hit is reported.
            void Watch(DamageReport r) { if (r.attackerBody == play.kabuto) speeds.Add(animator.speed); }
            GlobalEventManager.onServerDamageDealt += Watch;
            try { play.Do("tap primary", "wait 0.5"); }
            finally { GlobalEventManager.onServerDamageDealt -= Watch; }
            Assert.NotEmpty(speeds);
            Assert.All(speeds, s => Assert.Equal(0f, s));
            // Half a second later the model runs at normal speed again.
            Assert.Equal(1f, animator.speed);
        }

        // No freeze for damage over time, for hits without proc, for hits on himself or for others'
        // hits; a later hit stretches the freeze
        [Fact]
        public void HitStop_OnlyForHisBlows_AndALaterHitStretchesIt()
        {
            var play = new Play().Ready().Do("spawn boss 0 0 10", "spawn normal 0 0 -10");
            CharacterBody boss = CharacterBody.readOnlyInstancesList.First(b => b.isBoss), other = Last();
            Animator animator = play.kabuto.modelLocator.modelTransform.GetComponent<Animator>();
            // In turn damage over time, a hit with proc coefficient 0, a hit on himself and
            // another body's hit; none of them may stop the model.
            Strike(play.kabuto, boss, 1f, flags: DamageType.DoT);
            Strike(play.kabuto, boss, 1f, proc: 0f);
            Strike(play.kabuto, play.kabuto, 1f);
            Strike(other, boss, 1f);
            Assert.Equal(1f, animator.speed);

            // A plain blow of his freezes the model at once, within the same frame.
            Strike(play.kabuto, boss, 1f);
            Assert.Equal(0f, animator.speed);
            // A second blow 0.04 s after the first keeps the model frozen at 0.08 s; at 0.12 s,
            // 0.08 s after that blow, it moves again.
            play.Do("wait 0.04");
            Strike(play.kabuto, boss, 1f);
            play.Do("wait 0.04");
            Assert.Equal(0f, animator.speed);
            play.Do("wait 0.04");
            Assert.Equal(1f, animator.speed);
        }

        // A command that can't be carried out is said, and the session goes on
        [Fact]
        public void AimOnceHisBodyIsGone_IsSaidAndTheSessionGoesOn()
        {
            var play = new Play().Ready();
            // His body dies, so the aim below has nothing to turn.
            play.kabuto.healthComponent.Suicide();
            play.Do("wait 10", "aim 0 1 10", "print");
            // A failed command prints "? ", the command and the reason; the "---" of the print
            // after it shows the session carried on to the next command.
            Assert.Contains("? aim 0 1 10 (the player has no body)\n---", play.screen.ToString());
        }

        [Fact]
        public void VoiceLine_EdoTenseiIsSaidOnHisVoiceWhenCast()
        {
            // Aim and print come first, so the screen can be cleared of everything before the
            // cast.
            var play = new Play().Ready().Do("aim 0 1 10", "print");
            // Hushing him first means no line is already being said, which would drop the cast's
            // line.
            VoiceBox.Hush(play.kabuto.gameObject);
            // Clearing the screen leaves only the second print's sounds line to read.
            play.screen.GetStringBuilder().Clear();
            play.Do("tap special", "print");
            string sounds = play.screen.ToString().Split('\n').Single(l => l.StartsWith("sounds: "));
            // Substring(8) cuts off "sounds: "; exactly one of the listed sounds may be one of his
            // lines.
            Assert.Single(sounds.Substring(8).Split(", "), e => e.StartsWith("Play_Kabuto_"));
            // The first Edo Tensei line must be posted on his voice object, not on the body
            // itself.
            Assert.Contains(KabutoVoiceLines.EdoTensei[0] + " on " + StormVoice.voiceObjectName, sounds);
        }

        // A hurt line for a loss of 15% between two frames, not again for 4 s, and dropped while a
        // line is being said; the death line cuts in, once
        [Fact]
        public void HurtAndDeathLines_FollowTheLossTheCooldownAndTheLineBeingSaid()
        {
            // The enemy is 30 m away and the short wait lets a frame pass before the hits.
            var play = new Play().Ready().Do("spawn normal 0 0 30", "wait 0.05");
            CharacterBody kabuto = play.kabuto, enemy = Last();
            // Full combined health is the base the fractions of each hit are taken from.
            float full = kabuto.healthComponent.fullCombinedHealth;
            VoiceBox.Hush(kabuto.gameObject);
            // One enemy hit for a fraction of full health, then a single 0.05 s step, so the loss
            // falls between two frames.
            List<string> Hit(float fraction) => Posted(() => { Strike(enemy, kabuto, fraction * full); play.Do("wait 0.05"); });

            // A 12% loss is under the 15% threshold: no line.
            Assert.Empty(Hit(0.12f));
            // An 18% loss crosses it, and one hurt line is said.
            Assert.Contains(Assert.Single(Hit(0.18f)), KabutoVoiceLines.Hurt);
            // Hushed so the second hit is held back by the cooldown alone, not by the first line
            // still being said.
            VoiceBox.Hush(kabuto.gameObject);
            Assert.Empty(Hit(0.18f));
            // The 4 s cooldown is over; healing to full keeps the hits still to come far from
            // killing him.
            play.Do("wait 4");
            kabuto.healthComponent.Heal(full, default(ProcChainMask));
            // Casting the special posts exactly the Edo Tensei lines.
            Assert.Equal(KabutoVoiceLines.EdoTensei, Posted(() => play.Do("aim 0 1 10", "tap special")));
            // Past the cooldown an 18% loss is still dropped, because the Edo Tensei line is being
            // said.
            Assert.Empty(Hit(0.18f));

            int stops = AkSoundEngine.stoppedObjects.Count;
            // The death line comes while the Edo Tensei line is still going, and stopping his
            // voice cuts that line off.
            List<string> death = Posted(() => { kabuto.healthComponent.Suicide(); play.Do("wait 0.5"); });
            Assert.Equal(KabutoVoiceLines.Death, death);
            Assert.True(AkSoundEngine.stoppedObjects.Count > stops);
        }
    }
}
