// The summons: Shikabane Kuchiyose (the utility's glide and guards), Edo Tensei (the special's
// coffins, the reanimated and the fallen ally) and the passive that feeds them.
using System;
using System.Collections.Generic;
using System.Linq;
using KabutoMod.Forms;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Bonds;
using KabutoMod.Survivors.Kabuto.Components;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;

namespace KabutoMod.Tests
{
    /// <summary>
    /// The summon tests share the Play session and these helpers; the coffins' static test slots
    /// are always reset after use.
    /// </summary>
    public class SummonTests
    {
        /// <summary>
        /// The b check drops bodies already destroyed but still in the instance list.
        /// </summary>
        static List<CharacterBody> Bodies(Func<CharacterBody, bool> which) =>
            CharacterBody.readOnlyInstancesList.Where(b => b && which(b)).ToList();

        static CharacterBody Last() => CharacterBody.readOnlyInstancesList.Last();

        static List<CharacterBody> Guards() => Bodies(Decoys.IsGuard);

        static List<CharacterBody> Reanimated() => Bodies(b => b.HasBuff(KabutoBuffs.reanimatedBuff));

        /// <summary>
        /// He has no gauge component until something fills it, so a missing gauge reads 0.
        /// </summary>
        static float Gauge(Play play) => FormGauge.Of(play.kabuto) ? FormGauge.Of(play.kabuto).value : 0f;

        /// <summary>
        /// Health lost, measured from full health.
        /// </summary>
        static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;

        /// <summary>Every hit dealt while <paramref name="act"/> runs.</summary>
        static List<DamageReport> Hits(Action act)
        {
            var hits = new List<DamageReport>();
            // The same method group is added and removed, so the finally unhooks it even when act
            // throws and no handler leaks into later tests.
            GlobalEventManager.onServerDamageDealt += hits.Add;
            try { act(); }
            finally { GlobalEventManager.onServerDamageDealt -= hits.Add; }
            return hits;
        }

        /// <summary>An ally of another mod, dead with its master kept (as the gift's "kill" does).</summary>
        static CharacterBody KillPartner(string name)
        {
            // Takes the first living body whose character is the given name with "Body" added.
            CharacterBody body = Bodies(b => Kizuna.CharacterOf(b) == name + "Body" && b.healthComponent.alive).First();
            // With destroyOnBodyDeath off, the master outlives its body, so the ally can be
            // brought back later.
            body.master.destroyOnBodyDeath = false;
            body.healthComponent.Suicide();
            return body;
        }

        /// <summary>Holds the coffins to set characters for one test.</summary>
        static void Slots(string left, string right, Action act)
        {
            // EdoTensei's static slot fields decide the coffins; resetting them to "" in the
            // finally gives later tests the normal draw.
            EdoTensei.testLeft = left;
            EdoTensei.testRight = right;
            try { act(); }
            finally { EdoTensei.testLeft = EdoTensei.testRight = ""; }
        }

        // ---- Shikabane Kuchiyose ----

        [Fact]
        public void Utility_GlidesAlongTheAim_SummonsTwoGuardsThatTauntAndSlash_AndRushes()
        {
            // The enemy stands 20 m ahead and the aim points at it along +z.
            var play = new Play().Ready().Do("spawn normal 0 0 20", "aim 0 1 20");
            CharacterBody lemurian = Last();
            // Speed is read before the cast so the rush's 1.4 factor can be checked against it.
            float speed = play.kabuto.moveSpeed;
            List<DamageReport> hits = Hits(() => play.Do("tap utility", "wait 0.4"));
            // About 11 units along the aim, in 0.3 s
            Assert.InRange(play.kabuto.transform.position.z, 10f, 12f);
            // Sorting by x puts the left guard first.
            List<CharacterBody> guards = Guards().OrderBy(g => g.transform.position.x).ToList();
            Assert.Equal(2, guards.Count);
            foreach (CharacterBody guard in guards)
            {
                Assert.Equal(TeamIndex.Player, guard.teamComponent.teamIndex);
                Assert.Same(play.kabuto.master, guard.master.minionOwnership.ownerMaster);
                Assert.IsType<GuardLife>(guard.GetComponent<EntityStateMachine>().state);
                // Both guards stand 0.8 m ahead of where he started, not where the glide ends.
                Assert.Equal(0.8f, guard.transform.position.z, 1);
            }
            // 1.8 to each side of the aim, where he stood
            Assert.Equal(-1.8f, guards[0].transform.position.x, 1);
            Assert.Equal(1.8f, guards[1].transform.position.x, 1);
            Assert.True(play.kabuto.HasBuff(KabutoBuffs.guardRushBuff));
            // The rush buff raises his move speed by 40%.
            Assert.Equal(speed * 1.4f, play.kabuto.moveSpeed, 2);
            Assert.True(play.kabuto.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // Casting the utility puts 6 into the gauge.
            Assert.Equal(6f, Gauge(play));

            hits.AddRange(Hits(() => play.Do("wait 1.5")));
            // The 1.45 s invincibility is over; the enemy is drawn onto a guard and slashed by them
            Assert.False(play.kabuto.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // The enemy's AI has a guard as its current target, which is the taunt.
            Assert.Contains(lemurian.master.GetComponent<BaseAI>().currentEnemy.gameObject, guards.Select(g => g.gameObject));
            // A guard's slash carries the guard damage type.
            Assert.Contains(hits, h => h.victimBody == lemurian && Decoys.IsGuard(h.attackerBody)
                && KabutoDamage.Is(h.damageInfo, KabutoDamage.guard));
        }

        [Theory]
        [InlineData(12f, true)]  // out of reach: leaps at it
        [InlineData(3f, false)]  // in reach: slashes where it stands
        public void Guards_LeapOnlyAtTargetsOutOfReach(float z, bool leaps)
        {
            // He glides away from the enemy, so only the distance from the guards to the enemy
            // decides whether they leap.
            var play = new Play().Ready().Do($"spawn normal 0 0 {z}", "aim 0 1 -20");
            CharacterBody lemurian = Last();
            play.Do("tap utility", "wait 0.1");
            List<CharacterBody> guards = Guards();
            // Guards start at ground height; rise tracks how high either one gets above it.
            float ground = guards[0].transform.position.y, rise = 0f;
            List<DamageReport> hits = Hits(() =>
            {
                // 36 steps of 0.05 s cover 1.8 s of the guards' life.
                for (int i = 0; i < 36; i++)
                {
                    play.Do("wait 0.05");
                    rise = Mathf.Max(rise, guards.Max(g => g.transform.position.y) - ground);
                }
            });
            // A rise over half a metre counts as a leap.
            Assert.Equal(leaps, rise > 0.5f);
            Assert.Contains(hits, h => h.victimBody == lemurian && Decoys.IsGuard(h.attackerBody));
        }

        [Fact]
        public void Guards_LastEightSecondsPlusTheirBonus_ThenTurnToPaper()
        {
            var play = new Play().Ready().Do("tap utility", "wait 0.2");
            List<CharacterBody> guards = Guards();
            // The second guard wears AnbuLook; it must be gone once it turns to paper.
            Assert.True(guards[1].GetComponent<AnbuLook>());
            // 1.5 s of bonus life for the first guard only.
            SummonLife.Add(guards[0], 1.5f);
            // 8.1 s after the cast the plain guard has run out.
            play.Do("wait 7.9");
            // The plain guard is paper now, its guard look gone; the one with the bonus lives on
            Assert.False(guards[1].healthComponent.alive);
            Assert.IsType<DecoyEnd>(guards[1].GetComponent<EntityStateMachine>().state);
            Assert.False(guards[1].GetComponent<AnbuLook>());
            Assert.True(guards[0].healthComponent.alive);
            play.Do("wait 1.5");
            // After 9.6 s the guard with the bonus is gone too; the guards[0] check covers a body
            // already destroyed.
            Assert.False(guards[0] && guards[0].healthComponent.alive);
        }

        [Fact]
        public void Glide_HasItsClimbClamped()
        {
            // Aim 6 across and 8 up is about 53° above level.
            var play = new Play().Ready().Do("aim 6 8 0");
            Vector3 from = play.kabuto.transform.position;
            play.Do("tap utility", "wait 0.4");
            Vector3 moved = play.kabuto.transform.position - from;
            // The aim's height is clamped to 0.35 before normalizing: about 30° up at most, not 50°
            Assert.InRange(moved.x, 8f, 11f);
            // Clamping the height to 0.35 against the 0.6 across gives about 30°, a climb of at
            // most about 0.6 of the distance across.
            Assert.InRange(moved.y, 1f, moved.x * 0.6f);
        }

        [Theory]
        [InlineData("utility")]
        [InlineData("special")]
        public void Summons_GetNoCopyOfHisItemsThatBringAllies(string button)
        {
            var play = new Play().Ready().Do("aim 0 1 10");
            Inventory items = play.kabuto.master.inventory;
            // Hex Haunting is looked up by name in the item catalog.
            ItemIndex hex = ItemCatalog.FindItemIndex("HexHaunting");
            items.GiveItem(RoR2Content.Items.BeetleGland);
            items.GiveItem(hex);
            // Either skill, with 1.2 s for the summons to appear.
            play.Do($"tap {button}", "wait 1.2");
            // Summons are the bodies whose master's owner is his master.
            List<CharacterBody> summoned = Bodies(b => b.master && b.master.minionOwnership && b.master.minionOwnership.ownerMaster == play.kabuto.master);
            Assert.Equal(2, summoned.Count);
            foreach (CharacterBody body in summoned)
            {
                Assert.Equal(0, body.master.inventory.GetItemCount(RoR2Content.Items.BeetleGland));
                Assert.Equal(0, body.master.inventory.GetItemCount(hex));
            }
        }

        // ---- Edo Tensei ----

        [Fact]
        public void Special_CoffinsStrike_SacrificesAreSpent_AndTwoOfThePartnersRiseStronger()
        {
            // One enemy near the right coffin and one 8 m behind him.
            var play = new Play().Ready().Do("spawn normal 2.6 0 3", "spawn normal 0 0 -8", "aim 0 1 10");
            // Index 1 is the first spawned body, his being the first.
            CharacterBody near = CharacterBody.readOnlyInstancesList[1], far = Last();
            play.kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, 15f);
            play.kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, 15f);

            List<DamageReport> hits = Hits(() => play.Do("tap special", "wait 1.2"));
            DamageReport coffin = Assert.Single(hits, h => KabutoDamage.Is(h.damageInfo, KabutoDamage.coffin));
            Assert.Same(near, coffin.victimBody);
            Assert.Same(play.kabuto, coffin.attackerBody);
            // Three times his damage, through the armor
            Assert.Equal(3f * play.kabuto.damage * 100f / (100f + near.armor), coffin.damageDealt, 2);
            Assert.Equal(0f, Lost(far));
            Assert.Equal(0, play.kabuto.GetBuffCount(KabutoBuffs.sacrificeBuff));
            // The cast adds 12 to the gauge.
            Assert.Equal(12f, Gauge(play));

            List<CharacterBody> raised = Reanimated().OrderBy(b => b.transform.position.x).ToList();
            Assert.Equal(2, raised.Count);
            Assert.NotEqual(Kizuna.CharacterOf(raised[0]), Kizuna.CharacterOf(raised[1]));
            foreach (CharacterBody body in raised)
            {
                Assert.Contains(Kizuna.CharacterOf(body), EdoTensei.characters);
                Assert.Equal(TeamIndex.Player, body.teamComponent.teamIndex);
                Assert.Same(play.kabuto.master, body.master.minionOwnership.ownerMaster);
                // One stack of its own plus one per sacrifice spent.
                Assert.Equal(3, body.GetBuffCount(KabutoBuffs.reanimatedBuff)); // 1 + 2 sacrifices
                Assert.NotNull(body.GetComponent<ReanimatedLook>());
                Assert.Equal(3.06f, body.transform.position.z, 1);
            }
            // Each beside its coffin, 40° off the aim, 4 m out and 1.2 m to its side
            Assert.Equal(-3.77f, raised[0].transform.position.x, 1);
            Assert.Equal(3.77f, raised[1].transform.position.x, 1);
        }

        [Fact]
        public void Reanimated_CastTheirJutsu_Brawl_ThenCrumble()
        {
            var play = new Play().Ready().Do("aim 0 1 10");
            // Left coffin held to Minato, right one empty; per the log lines checked later, ":s"
            // sets the secondary first.
            Slots("MinatoBody:s", "", () => play.Do("tap special", "wait 1.2"));
            CharacterBody minato = Assert.Single(Reanimated());
            Assert.Equal("MinatoBody", Kizuna.CharacterOf(minato));
            CharacterMaster master = minato.master;
            Vector3 raisedAt = minato.transform.position;
            // The enemy is set 30 m ahead, in line with Minato's x.
            play.Do("spawn normal -3.77 0 30");
            CharacterBody lemurian = Last();

            List<DamageReport> hits = Hits(() => play.Do("wait 2.5"));
            string log = play.session.TakeLog();
            // The log shows the reanimated body cast its secondary once and then finished.
            Assert.Contains("QuaneniaMinatoBody casts " + minato.skillLocator.secondary.skillDef.skillName + " (1)", log);
            Assert.Contains("QuaneniaMinatoBody done after 1 cast(s)", log);
            // Brawling: it closes in on the enemy (to 6 m) and strikes it
            Assert.InRange(minato.transform.position.z, raisedAt.z + 5f, lemurian.transform.position.z - 4f);
            hits.AddRange(Hits(() => play.Do("wait 3.5")));
            Assert.Contains(hits, h => h.attackerBody == minato && h.victimBody == lemurian);
            // Still alive 6 s after rising.
            Assert.True(minato);

            play.Do("wait 1");
            // A second later both the body and its master are gone.
            Assert.False(minato);
            Assert.False(master);
        }

        [Theory]
        [InlineData("-", "-", "", "", null)]                                     // both held empty
        [InlineData("MinatoBody:p", "", "MinatoBody", "", "special first")]       // one fixed: the other empty
        [InlineData("NoSuchBody", "HakuBody:s", "", "HakuBody", "secondary first")] // an unknown name: empty
        public void Coffins_HeldToCharacters(string left, string right, string inLeft, string inRight, string first)
        {
            var play = new Play().Ready().Do("aim 0 1 10");
            play.kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, 15f);
            // ":p" sets the special first and ":s" the secondary first, as the log check below
            // shows.
            Slots(left, right, () => play.Do("tap special", "wait 1.2"));
            List<CharacterBody> raised = Reanimated();
            // SingleOrDefault gives null when no raised body is on that side, which reads as "".
            Assert.Equal(inLeft, raised.Where(b => b.transform.position.x < 0f).Select(Kizuna.CharacterOf).SingleOrDefault() ?? "");
            Assert.Equal(inRight, raised.Where(b => b.transform.position.x > 0f).Select(Kizuna.CharacterOf).SingleOrDefault() ?? "");
            // Spent even when nobody rises
            Assert.Equal(0, play.kabuto.GetBuffCount(KabutoBuffs.sacrificeBuff));
            // The log names the number of sacrifices spent and which skill went first.
            if (first != null) Assert.Contains("1 sacrifices, " + first, play.session.TakeLog());
        }

        [Fact]
        public void Special_BringsBackAFallenAlly_OnceAStage()
        {
            // Minato is spawned as an ally, 3 m to his right.
            var play = new Play().Ready().Do("spawn Minato 3 0 0", "aim 0 1 10");
            CharacterMaster ally = Last().master;
            KillPartner("Minato");
            play.Do("wait 0.3", "tap special", "wait 1.2");
            CharacterBody back = ally.GetBody();
            Assert.True(back && back.healthComponent.alive);
            // In the left coffin, a quarter weaker, with the pool's draw in the right one only
            Assert.Equal(-3.77f, back.transform.position.x, 1);
            Assert.True(back.HasBuff(KabutoBuffs.revivedBuff));
            Assert.NotNull(back.GetComponent<ReanimatedLook>());
            // Revived at 75% of base health and damage.
            Assert.Equal(0.75f * back.baseMaxHealth, back.maxHealth, 1);
            Assert.Equal(0.75f * back.baseDamage, back.damage, 1);
            // The one reanimated body, from the pool, stands in the right coffin.
            Assert.True(Assert.Single(Reanimated()).transform.position.x > 0f);

            KillPartner("Minato");
            // Stock is set by hand so the special can be recast without waiting.
            play.kabuto.skillLocator.special.stock = 1;
            play.Do("wait 0.3", "tap special", "wait 1.2");
            // The same stage refuses a second revival.
            Assert.False(ally.GetBody() && ally.GetBody().healthComponent.alive);

            // Again on the next stage
            play.kabuto.skillLocator.special.stock = 1;
            // A new stage allows another.
            play.Do("stage", "wait 0.3", "tap special", "wait 1.2");
            Assert.True(ally.GetBody() && ally.GetBody().healthComponent.alive);
        }

        // A kunai Minato stuck within reach takes the right coffin to it
        [Fact]
        public void Special_ThroughAMarkedKunai_RaisesTheRightCoffinThere()
        {
            // A kunai of Minato's is placed at (8, 0, 12).
            var play = new Play().Ready().Do("spawn Minato 3 0 0", "place Minato.Kunai Minato 8 0 12", "aim 0 1 10");
            Slots("", "HakuBody:s", () => play.Do("tap special", "wait 1.2"));
            CharacterBody haku = Assert.Single(Reanimated());
            Assert.Equal("HakuBody", Kizuna.CharacterOf(haku));
            // The right coffin's body rises within 1.5 m of the kunai.
            Assert.InRange((haku.footPosition - new Vector3(8f, 0f, 12f)).magnitude, 0f, 1.5f);
        }

        [Fact]
        public void Special_CastBy_ADeadCaster_StrikesAndRaisesNothing()
        {
            var play = new Play().Ready().Do("spawn boss 2.6 0 3", "aim 0 1 10");
            CharacterBody boss = Last(), kabuto = play.kabuto;
            play.Do("tap special");
            // At most 20 steps of 0.02 s, until the first coffin is rising.
            for (int i = 0; i < 20 && UnityEngine.Object.FindObjectsOfType<CoffinRise>().Length == 0; i++) play.Do("wait 0.02");
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CoffinRise>());
            List<DamageReport> hits = Hits(() =>
            {
                // He dies after the coffins have begun to rise but before they strike.
                kabuto.healthComponent.Suicide();
                play.Do("wait 1");
            });
            Assert.DoesNotContain(hits, h => KabutoDamage.Is(h.damageInfo, KabutoDamage.coffin));
            Assert.Empty(Reanimated());
        }

        [Fact]
        public void Special_CanOnlyBeCutShortBySkillsOnceCast()
        {
            // Tapped at once, the utility cannot cut the cast short, so its stock is kept.
            var play = new Play().Ready().Do("aim 0 1 10", "tap special", "tap utility");
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(play.kabuto.gameObject, "Weapon");
            Assert.IsType<KabutoMod.Survivors.Kabuto.SkillStates.EdoTenseiCast>(weapon.state);
            Assert.Equal(1, play.kabuto.skillLocator.utility.stock);
            // 0.2 s later the cast is done and the utility takes over the Weapon machine.
            play.Do("wait 0.2", "tap utility");
            Assert.IsType<KabutoMod.Survivors.Kabuto.SkillStates.SummonGuards>(weapon.state);
        }

        // ---- The passive ----

        [Fact]
        public void Passive_AKillNearHim_GivesASacrifice_AndFillsTheGauge()
        {
            var play = new Play().Ready().Do("spawn normal 0 0 8", "aim 0 1 8", "hold primary");
            CharacterBody lemurian = Last();
            // The primary is held up to 4 s, until the enemy dies.
            for (int i = 0; i < 40 && lemurian.healthComponent.alive; i++) play.Do("wait 0.1");
            play.Do("release primary");
            Assert.False(lemurian.healthComponent.alive);
            Assert.Equal(1, play.kabuto.GetBuffCount(KabutoBuffs.sacrificeBuff));
            // A normal kill fills the gauge by 2.
            Assert.Equal(2f, Gauge(play));
        }

        [Fact]
        public void Sacrifices_ComeOnlyFromDeathsOfOtherTeamsWithin30m()
        {
            // Normals at 29 m and 31 m, and Minato on his team.
            var play = new Play().Ready().Do("spawn normal 0 0 29", "spawn normal 0 0 31", "spawn Minato 3 0 0");
            // Every death is self-caused, so no kill is his.
            foreach (CharacterBody body in Bodies(b => b != play.kabuto)) body.healthComponent.Suicide();
            play.Do("wait 0.1");
            // Only the normal at 29 m counts: the other is past 30 m and Minato is on his own
            // team.
            Assert.Equal(1, play.kabuto.GetBuffCount(KabutoBuffs.sacrificeBuff));
            // Deaths nobody of his caused fill no gauge
            Assert.Equal(0f, Gauge(play));
        }

        [Theory]
        [InlineData("normal", false, 2f)]
        [InlineData("elite", false, 5f)]
        [InlineData("boss", false, 15f)]
        [InlineData("normal", true, 2f)] // a guard's kill is his
        public void Kills_FillTheGauge_ByTheVictimsWorth(string kind, bool byGuard, float worth)
        {
            var play = new Play().Ready().Do("aim 0 1 -10");
            // The guard is summoned before the victim spawns and before the gauge is read, so the
            // utility's own 6 is not counted.
            if (byGuard) play.Do("tap utility", "wait 0.2");
            play.Do($"spawn {kind} 0 0 25");
            CharacterBody victim = Last();
            CharacterBody killer = byGuard ? Guards()[0] : play.kabuto;
            float before = Gauge(play);
            // 1e6 damage is enough to kill each victim outright.
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = killer.gameObject, damage = 1e6f, position = victim.corePosition });
            Assert.False(victim.healthComponent.alive);
            Assert.Equal(before + worth, Gauge(play));
        }

        [Theory]
        [InlineData("kabuto", 0, true, 1f)]   // his own hits are not raised by his mark
        [InlineData("trap", 0, true, 1.2f)]   // but his traps' are
        [InlineData("guard", 0, true, 1.2f)]
        [InlineData("guard", 0, false, 1f)]
        [InlineData("partner", 3, false, 1.2f)] // a tenth a reanimated stack past the first
        [InlineData("partner", 3, true, 1.44f)]
        public void MarkedTargets_AndSacrificesStacks_RaiseHisSidesHits(string who, int stacks, bool marked, float factor)
        {
            var play = new Play().Ready().Do("aim 0 1 -10", "spawn Minato 3 0 0");
            CharacterBody partner = Last();
            if (who == "guard") play.Do("tap utility", "wait 0.2");
            // Reanimated stacks are set on the partner directly.
            if (stacks > 0) partner.SetBuffCount(KabutoBuffs.reanimatedBuff.buffIndex, stacks);
            play.Do("spawn boss 0 0 30");
            CharacterBody boss = Last();
            if (marked) Command.Mark(boss);
            CharacterBody attacker = who == "guard" ? Guards()[0] : who == "partner" ? partner : play.kabuto;
            // No crit and no proc, so only the mark and the stacks change the damage.
            var blast = new BlastAttack
            {
                attacker = attacker.gameObject, teamIndex = TeamIndex.Player, position = boss.corePosition, radius = 1f,
                falloffModel = BlastAttack.FalloffModel.None, baseDamage = 10f, crit = false, procCoefficient = 0f
            };
            // The trap type makes his own blast count as a trap's.
            if (who == "trap") DamageAPI.AddModdedDamageType(blast, KabutoDamage.trap);
            DamageReport hit = Assert.Single(Hits(() => blast.Fire()), h => h.victimBody == boss);
            // Factors multiply, cut by armor: 3 stacks give 1 + 0.1 × 2 = 1.2, and a mark on top
            // gives 1.2 × 1.2 = 1.44.
            Assert.Equal(10f * factor * 100f / (100f + boss.armor), hit.damageDealt, 2);
        }

        [Fact]
        public void Pick_PrefersTheMarked_ThenTheStrong_ThenTheClosest()
        {
            // Normal at 5 m, elite at 10 m, boss at 15 m.
            var play = new Play().Ready().Do("spawn normal 0 0 5", "spawn elite 0 0 10", "spawn boss 0 0 15");
            CharacterBody normal = CharacterBody.readOnlyInstancesList[1], elite = CharacterBody.readOnlyInstancesList[2], boss = Last();
            Vector3 at = play.kabuto.corePosition;
            // ?. turns no pick into null.
            CharacterBody Picked(float radius, bool strong) => Command.Pick(TeamIndex.Player, at, radius, strong)?.healthComponent.body;

            // Without the strong flag, the closest wins.
            Assert.Same(normal, Picked(30f, false));
            // With it, the boss outranks the closer ones.
            Assert.Same(boss, Picked(30f, true));
            Command.Mark(elite);
            // A mark beats being closer.
            Assert.Same(elite, Picked(30f, false));
            // Weight: boss 4 over a marked elite's 3
            Assert.Same(boss, Picked(30f, true));
            // Nobody is within 2 m, so nothing is picked.
            Assert.Null(Picked(2f, false));
        }

        [Fact]
        public void Guards_TauntOnlyWithin40m()
        {
            // Both would rather go for him, nearer than the guards
            var play = new Play().Ready().Do("spawn normal 0 0 25", "spawn normal 0 0 52", "aim 0 1 20");
            CharacterBody near = CharacterBody.readOnlyInstancesList[1], far = Last();
            play.Do("tap utility", "wait 0.2");
            List<GameObject> guards = Guards().Select(g => g.gameObject).ToList();
            // Only the near enemy is taunted onto a guard.
            Assert.Contains(near.master.GetComponent<BaseAI>().currentEnemy.gameObject, guards);
            Assert.DoesNotContain(far.master.GetComponent<BaseAI>().currentEnemy.gameObject, guards);
        }
    }
}
