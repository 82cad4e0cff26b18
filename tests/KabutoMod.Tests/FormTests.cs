// The snake form: its key, gauge, drain and endings, its four skills, the HUD's form slot and the
// form's mastery, played through the example's session.
using System;
using System.Collections.Generic;
using System.Linq;
using KabutoMod.Forms;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace KabutoMod.Tests
{
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Every server damage report lands here. The constructor subscribes and Dispose
        /// unsubscribes, and xUnit builds a new instance per test, so each test reads only its own
        /// hits. Without the unsubscribe, the static event would keep filling the lists of earlier
        /// tests.
        /// </summary>
        readonly List<DamageReport> hits = new List<DamageReport>();

        public FormTests() { GlobalEventManager.onServerDamageDealt += hits.Add; }

        public void Dispose() { GlobalEventManager.onServerDamageDealt -= hits.Add; }

        // A run whose gauge holds the amount, transformed by the form key when asked.
        static Play Snake(float gauge, bool enter = true)
        {
            // The 0.7 s wait after the key is the same span the first test watches before
            // SnakeEnter has run and the body counts as transformed. Tests that time the entry
            // themselves pass enter false.
            var play = new Play().Ready();
            FormGauge.Add(play.kabuto, gauge);
            if (enter) play.Do("key X", "wait 0.7");
            return play;
        }

        /// <summary>
        /// This reads the raw float, not the buff stack count shown to the player. The
        /// below-a-quarter test depends on that difference, since 24.9 shows as 25.
        /// </summary>
        static float Gauge(Play play) => FormGauge.Of(play.kabuto).value;

        /// <summary>
        /// Takes the last body in readOnlyInstancesList whose name has the prefix, so with several
        /// of a kind it is the last one in that list. It throws when none matches.
        /// </summary>
        static CharacterBody Body(string name) => CharacterBody.readOnlyInstancesList.Last(b => b.name.StartsWith(name));

        // The kabuto's hits of one skill slot.
        List<DamageReport> By(Play play, DamageSource source) => hits
            .Where(r => r.attacker == play.kabuto.gameObject && r.damageInfo.damageType.damageSource == source).ToList();

        // Each state the kabuto's machines went through, as "machine state".
        static List<string> Watch(Play play, float seconds)
        {
            // Samples every 0.05 s, so a state that starts and ends between two samples is never
            // seen. For 0.7 s that is about 14 samples. Distinct keeps the first-seen order, and a
            // null state gives the machine name with a trailing space.
            var seen = new List<string>();
            for (float t = 0f; t < seconds; t += 0.05f)
            {
                play.Do("wait 0.05");
                foreach (var machine in play.kabuto.GetComponents<EntityStateMachine>())
                    seen.Add(machine.customName + " " + machine.state?.GetType().Name);
            }
            return seen.Distinct().ToList();
        }

        // What the example's print shows of the HUD's form slot now.
        static string Slot(Play play)
        {
            // The builder length is noted before printing so that only the new print is searched,
            // not earlier output. First throws if the print has no form-slot line.
            int from = play.screen.GetStringBuilder().Length;
            play.Do("wait 0.02", "print");
            return play.screen.ToString().Substring(from).Split('\n').First(l => l.StartsWith("HUD form slot"));
        }

        static SkillDef[] Skills(CharacterBody body)
        {
            // Slots are read in the order primary, secondary, utility, special, so Assert.Equal on
            // two arrays compares slot by slot.
            var s = body.skillLocator;
            return new[] { s.primary.skillDef, s.secondary.skillDef, s.utility.skillDef, s.special.skillDef };
        }

        /// <summary>
        /// Kept in the same slot order as Skills returns, so the whole kit can be compared in one
        /// Assert.Equal.
        /// </summary>
        static readonly SkillDef[] snakeSkills = { SnakeForm.strikes, SnakeForm.bite, SnakeForm.slither, SnakeForm.roar };

        // Hit damage as a multiple of the body's damage, crits halved back.
        static void AssertCoefficient(float coefficient, DamageReport hit, float damage)
        {
            // For example, body damage 10 and a critical hit of 32 give 32 / 10 / 2 = 1.6. The
            // comparison rounds to 2 decimals.
            float ratio = hit.damageDealt / damage / (hit.damageInfo.crit ? 2f : 1f);
            Assert.Equal(coefficient, ratio, 2);
        }

        // ---- the form ----------------------------------------------------------------------

        [Fact]
        public void FormKeyAtAQuarterGaugeTransformsWithArmorPowerAndTheSnakesSkills()
        {
            var play = Snake(25f, enter: false);
            var body = play.kabuto;
            float armor = body.armor, damage = body.damage;
            SkillDef[] own = Skills(body);

            // Z must leave the body untransformed, because only X is bound as the form key.
            play.Do("key Z", "wait 0.1");                       // only the configured key
            Assert.False(SnakeForm.IsTransformed(body));
            play.Do("key X");
            List<string> seen = Watch(play, 0.7f);

            Assert.Contains("Body SnakeEnter", seen);
            Assert.True(SnakeForm.IsTransformed(body));
            Assert.True(FormController.Shown(body));
            // The form adds a flat 20 armor and multiplies damage by 2.27, both measured against
            // the values read before entry.
            Assert.Equal(armor + 20f, body.armor, 3);
            Assert.Equal(damage * 2.27f, body.damage, 2);
            Assert.Equal(snakeSkills, Skills(body));
            // own[0] is the kabuto's own primary, which the snake kit replaces.
            Assert.DoesNotContain(own[0], Skills(body));
        }

        [Fact]
        public void FormKeyBelowAQuarterDoesNothing()
        {
            const float gauge = 24.9f;                          // its buff shows 25, the gauge is what counts
            var play = Snake(gauge, enter: false);
            SkillDef[] own = Skills(play.kabuto);

            play.Do("key X");
            List<string> seen = Watch(play, 0.5f);

            Assert.DoesNotContain("Body SnakeEnter", seen);
            Assert.False(SnakeForm.IsTransformed(play.kabuto));
            // The gauge is unchanged to 3 decimals, so a refused press spends nothing.
            Assert.Equal(gauge, Gauge(play), 3);
            Assert.Equal(own, Skills(play.kabuto));
        }

        [Fact]
        public void TheFormDrainsFivePerSecondAndADrainedGaugePetrifies()
        {
            var play = Snake(25f, enter: false);
            var body = play.kabuto;
            SkillDef[] own = Skills(body);
            play.Do("key X", "wait 0.7");
            // The baseline is read after entry, so any drain during the entry does not count
            // against the 5 per second checked next.
            float before = Gauge(play);

            play.Do("wait 1");
            // The check uses only 1 decimal place, so it tolerates small step timing.
            Assert.Equal(before - 5f, Gauge(play), 1);
            Assert.True(SnakeForm.IsTransformed(body));

            // At most 25 - 5 = 20 is left after the first second, which takes at most 4 s at 5 per
            // second. Waiting 4.5 s is enough to drain it with a margin.
            play.Do("wait 4.5");
            Assert.False(SnakeForm.IsTransformed(body));
            Assert.Equal(0f, Gauge(play));
            Assert.True(body.HasBuff(KabutoBuffs.petrifiedBuff));
            Assert.Equal(0f, body.moveSpeed);
            // A gauge that drains out gives no sacrifice stacks. Only an early revert turns the
            // leftover into stacks.
            Assert.Equal(0, body.GetBuffCount(KabutoBuffs.sacrificeBuff));
            Assert.False(FormController.Shown(body));
            Assert.Equal(own, Skills(body));
        }

        [Fact]
        public void AnEarlyRevertTurnsTheLeftoverIntoSacrificeStacks()
        {
            var play = Snake(60f);
            var body = play.kabuto;
            float left = Gauge(play);   // about 58: a stack per 5 left
            // This keeps the leftover at least 0.5 from a multiple of 5, so the small drain
            // between this reading and the revert cannot change the floor. For example, 57.9 / 5 =
            // 11.58 gives 11 stacks.
            Assert.InRange(left % 5f, 0.5f, 4.5f);

            play.Do("key X");
            List<string> seen = Watch(play, 0.4f);

            Assert.Contains("Body SnakeRevert", seen);
            Assert.False(SnakeForm.IsTransformed(body));
            Assert.Equal(Mathf.FloorToInt(left / 5f), body.GetBuffCount(KabutoBuffs.sacrificeBuff));
            // The revert spends the whole leftover, so the gauge ends at zero and not at the
            // remainder below 5.
            Assert.Equal(0f, Gauge(play));
            Assert.False(body.HasBuff(KabutoBuffs.petrifiedBuff));
            Assert.DoesNotContain(SnakeForm.strikes, Skills(body));
            Assert.DoesNotContain(SnakeForm.roar, Skills(body));
        }

        [Fact]
        public void LeavingTheFormEndsTheFormsRunningSkill()
        {
            var play = Snake(100f);
            // Tapping special starts Hakugeki on the Weapon machine, which is still running when
            // the key is pressed.
            play.Do("aim 0 1 20", "hold special", "wait 0.1", "release special");
            Assert.Contains("Weapon Hakugeki", Watch(play, 0.05f));

            play.Do("key X", "wait 0.1");
            var weapon = EntityStateMachine.FindByCustomName(play.kabuto.gameObject, "Weapon");
            // About 0.1 s after leaving the form, the Weapon machine must be back in its main
            // state, not still in the snake skill.
            Assert.True(weapon.IsInMainState());
            play.Do("wait 0.5");
            // After another 0.5 s, no HakugekiStrike objects may remain from the interrupted
            // skill.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<HakugekiStrike>());
        }

        [Fact]
        public void TheGaugeFillsUpToItsTopFasterWithMasteryAndShowsRoundedUp()
        {
            var play = Snake(0f, enter: false);
            var body = play.kabuto;
            var gaugeBuff = SnakeForm.definition.gaugeBuff;

            // A negative amount clamps at zero and never leaves the gauge below 0.
            FormGauge.Add(body, -5f);
            Assert.Equal(0f, Gauge(play));
            FormGauge.Add(body, 0.2f);
            Assert.Equal(1, body.GetBuffCount(gaugeBuff));     // anything held shows as a whole point

            // The level is set directly, and the 0.05 s wait lets FormMastery.Level report it
            // before the fill is measured.
            FormMastery.Of(body).level = 8;                     // 8 levels: 1.1x the fill
            play.Do("wait 0.05");
            Assert.Equal(8, FormMastery.Level(body));
            FormGauge.Add(body, 10f);
            // The earlier 0.2 plus 10 × 1.1 gives 11.2, which shows the bonus applies to fill and
            // not to the amount already held.
            Assert.Equal(11.2f, Gauge(play), 3);

            // A 500 fill stops at the top of 100, both in the value and in the buff count.
            FormGauge.Add(body, 500f);
            Assert.Equal(100f, Gauge(play));
            Assert.Equal(100, body.GetBuffCount(gaugeBuff));
        }

        // ---- its skills ----------------------------------------------------------------------

        [Fact]
        public void SnakeStrikesWhipOnTheGround()
        {
            var play = Snake(100f);
            // The Lemurian stands 4 units ahead, within reach of a grounded strike.
            play.Do("spawn normal 0 0 4", "aim 0 1 4", "tap primary");
            List<string> seen = Watch(play, 0.4f);

            Assert.Contains("Weapon SnakeStrike", seen);
            Assert.DoesNotContain("Weapon SnakeAirStrike", seen);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<WhipLook>());
            DamageReport hit = Assert.Single(By(play, DamageSource.Primary));
            Assert.Equal(Body("Lemurian").gameObject, hit.victim.gameObject);
            AssertCoefficient(1.6f, hit, play.kabuto.damage);
            // each hit while transformed is a stack of energy
            Assert.Equal(1, play.kabuto.GetBuffCount(KabutoBuffs.energyBuff));
        }

        [Fact]
        public void SnakeStrikesWhipInTheAir()
        {
            var play = Snake(100f);
            // Holding jump for 0.15 s lifts the body off the ground, so primary picks the air
            // strike.
            play.Do("spawn normal 0 0 4", "aim 0 1 4", "hold jump", "wait 0.15", "release jump", "tap primary");
            List<string> seen = Watch(play, 0.4f);

            Assert.Contains("Weapon SnakeAirStrike", seen);
            Assert.DoesNotContain("Weapon SnakeStrike", seen);
            AssertCoefficient(1.6f, Assert.Single(By(play, DamageSource.Primary)), play.kabuto.damage);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SnakeStrikesQuickenWithAttackSpeed(bool midair)
        {
            var play = Snake(100f);
            // RecalculateStats is needed so the raised base speed reaches the attack speed the
            // strike reads.
            play.kabuto.baseAttackSpeed = 2f;
            play.kabuto.RecalculateStats();
            play.Do("spawn normal 0 0 4", "aim 0 1 4");
            if (midair) play.Do("hold jump", "wait 0.15", "release jump");
            // At twice the speed the bite lands at 0.1 s, not 0.2 s (0.09 s, not 0.18 s, midair).
            play.Do("tap primary", "wait 0.05");
            Assert.Single(By(play, DamageSource.Primary));
        }

        [Fact]
        public void TheNestBitesFourTimesAndThrowsTheVictimUp()
        {
            var play = Snake(100f);
            // The aim is level at the boss 20 units ahead, and 0.75 s of watching covers all four
            // bites.
            play.Do("spawn boss 0 0 20", "aim 0 0 20", "tap secondary");
            var boss = Body("BeetleQueen");
            List<string> seen = Watch(play, 0.75f);

            Assert.Contains("Weapon SnakeNest", seen);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<NestLook>());
            List<DamageReport> bites = By(play, DamageSource.Secondary);
            Assert.Equal(4, bites.Count);
            Assert.All(bites, b => Assert.Same(boss.healthComponent, b.victim));
            Assert.All(bites, b => AssertCoefficient(1.25f, b, play.kabuto.damage));
            // An upward speed above 10 is what proves the victim was thrown, not only hit.
            Assert.True(boss.characterMotor.velocity.y > 10f);
        }

        [Fact]
        public void ShedDashesBackLeavingASkinThatBursts()
        {
            var play = Snake(100f);
            var body = play.kabuto;
            play.Do("aim 0 1 8", "tap utility");
            // This is checked right after the tap, before any time passes, so the invincibility
            // covers the start of the dash.
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            List<string> seen = Watch(play, 0.3f);

            Assert.Contains("Body ShedDash", seen);
            // The aim points toward +z, so ending past -10 means the dash went backward.
            Assert.True(body.transform.position.z < -10f);
            var skin = Body("QuaneniaKabutoShedSkin");
            Assert.Same(body.master, skin.master.minionOwnership.ownerMaster);
            // The skin stays near the origin where the dash began, and it is owned by the kabuto's
            // master.
            Assert.InRange(skin.transform.position.z, -0.5f, 0.5f);

            // About 0.3 s watched plus 2.3 s plus the next 0.4 s brings the skin to its 3 seconds.
            // The Lemurian is placed 1 unit from the skin so the burst reaches it.
            play.Do("wait 2.3", "spawn normal 0 0 1");
            var lemurian = Body("Lemurian");
            play.Do("wait 0.4");
            Assert.False(skin.healthComponent.alive);           // three seconds, then it bursts
            DamageReport burst = hits.Single(r => r.victim == lemurian.healthComponent && r.damageInfo.damageType.damageSource == DamageSource.Utility);
            Assert.Equal(36f, burst.damageDealt / (burst.damageInfo.crit ? 2f : 1f), 1);   // 3x the skin's 12
        }

        [Theory]
        [InlineData("0 0", "SnakeDashB")]   // no input: away from the aim
        [InlineData("0 1", "SnakeDashF")]
        [InlineData("1 0", "SnakeDashR")]
        [InlineData("-1 0", "SnakeDashL")]
        public void ShedPlaysTheDashOfItsDirection(string move, string clip)
        {
            var play = Snake(100f);
            play.Do("aim 0 1 8", "move " + move, "tap utility");
            var animator = play.kabuto.modelLocator.modelTransform.GetComponent<Animator>();
            // Only the FullBody, Override layer is checked, where the dash clip for the move input
            // plays.
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("FullBody, Override")).IsName(clip));
        }

        [Fact]
        public void TheDragonsWhiskersKeepAPartOfTheirReach()
        {
            // The session is not readied, because only the dragon effect and a frame step are
            // needed.
            var play = new Play();
            var dragon = UnityEngine.Object.Instantiate(KabutoAssets.dragonEffect);
            Transform root = new GameObject("l mustache bone01").transform;
            // Passing false keeps the local values, so the tip's 2-unit offset is set relative to
            // the root.
            root.SetParent(dragon.transform, false);
            Transform tip = new GameObject("l mustache bone02").transform;
            tip.SetParent(root, false);
            tip.localPosition = new Vector3(2f, 0f, 0f);
            // A link 2 units from its root ends 0.3 away, however many frames pass.
            play.Do("wait 0.1");
            // After 0.1 s the link measures 0.3 and not the 2 units that were set.
            Assert.Equal(0.3f, Vector3.Distance(root.position, tip.position), 3);
        }

        [Fact]
        public void WhiteRageSendsThreeStunningStrikes()
        {
            var play = Snake(100f);
            play.Do("spawn boss 0 0 30", "aim 0 1 30", "tap special");
            var boss = Body("BeetleQueen");
            List<string> seen = Watch(play, 0.6f);

            Assert.Contains("Weapon Hakugeki", seen);
            // All three strikes exist at once after 0.6 s, before any of them has to land.
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<HakugekiStrike>().Length);
            // This polls for up to 50 × 0.1 = 5 s, so travel time to a boss 30 units away does not
            // fix the timing.
            for (int i = 0; i < 50 && By(play, DamageSource.Special).Count < 3; i++) play.Do("wait 0.1");

            List<DamageReport> strikes = By(play, DamageSource.Special);
            Assert.Equal(3, strikes.Count);
            Assert.All(strikes, s => Assert.Same(boss.healthComponent, s.victim));
            Assert.All(strikes, s => AssertCoefficient(2.5f, s, play.kabuto.damage));
            // The boss's first state machine must be in StunState after the strikes.
            Assert.IsType<EntityStates.StunState>(boss.GetComponent<EntityStateMachine>().state);
        }

        [Fact]
        public void WhiteRageSpendsTheEnergyForMoreDamage()
        {
            var play = Snake(100f);
            play.Do("spawn boss 0 0 30", "aim 0 0 30", "tap secondary", "wait 0.75");
            int energy = play.kabuto.GetBuffCount(KabutoBuffs.energyBuff);
            // Each of the four nest bites adds one energy stack.
            Assert.Equal(4, energy);   // a stack per bite

            play.Do("aim 0 1 30", "tap special", "wait 0.5");
            // The special consumes every stack within 0.5 s.
            Assert.Equal(0, play.kabuto.GetBuffCount(KabutoBuffs.energyBuff));
            for (int i = 0; i < 50 && By(play, DamageSource.Special).Count < 1; i++) play.Do("wait 0.1");
            // Four stacks give 2.5 + 0.2 × 4 = 3.3 times the body's damage on a strike.
            AssertCoefficient(2.5f + 0.2f * energy, By(play, DamageSource.Special)[0], play.kabuto.damage);
        }

        // ---- the HUD and mastery ------------------------------------------------------------

        [Fact]
        public void TheHudsFormSlotShowsTheGaugeAndTheKey()
        {
            var play = Snake(0f, enter: false);
            // At an empty gauge the slot shows 0 as its number and the bound key as its button
            // text.
            Assert.Equal("HUD form slot: CooldownText \"0\" | ButtonText \"X\"", Slot(play).Trim());

            FormGauge.Add(play.kabuto, 30f);
            Assert.Contains("CooldownText \"30\"", Slot(play));

            FormGauge.Add(play.kabuto, 70f);                        // charged: the number goes
            // The two adds make 100, a full charge, and there the number is blank.
            Assert.Contains("CooldownText \"\"", Slot(play));

            play.Do("key X", "wait 0.7");                           // transformed: it counts down
            int count = play.kabuto.GetBuffCount(SnakeForm.definition.gaugeBuff);
            // About 0.7 s into the form, drain has taken 1 to 5 off the full 100. The slot shows
            // the same rounded count as the buff.
            Assert.InRange(count, 95, 99);
            Assert.Contains($"CooldownText \"{count}\"", Slot(play));
        }

        [Fact]
        public void MasteryGrowsByAShareOfTheDamageDealt()
        {
            var play = Snake(100f);
            var mastery = FormMastery.Of(play.kabuto);
            play.Do("spawn boss 0 0 20", "aim 0 0 20", "tap secondary", "wait 0.75");

            float dealt = By(play, DamageSource.Secondary).Sum(r => r.damageDealt);
            Assert.True(dealt > 0f);
            // 5% of the nest's damage becomes experience, compared to 2 decimals.
            Assert.Equal(dealt * 0.05f, mastery.experience, 2);
            // That share stays below the first level's 125, so the level is still 0.
            Assert.Equal(0, mastery.level);
        }

        [Fact]
        public void MasteryLevelsRaiseDamageShowOnTheHudAndStopAtTheCap()
        {
            var play = Snake(100f);
            var body = play.kabuto;
            var mastery = FormMastery.Of(body);
            float damage = body.damage;
            mastery.experience = 124.9f;                            // 0.1 short of level 1
            play.Do("spawn boss 0 0 20", "aim 0 0 20", "tap secondary", "wait 0.75");

            float gained = By(play, DamageSource.Secondary).Sum(r => r.damageDealt) * 0.05f;
            Assert.Equal(1, mastery.level);
            // Experience past 125 carries into the next level instead of being lost.
            Assert.Equal(124.9f + gained - 125f, mastery.experience, 2);   // the rest carries over
            Assert.Equal(1, FormMastery.Level(body));
            Assert.Equal(damage * 1.04f, body.damage, 2);           // +4% a level, times the form's power
            // The level is appended to the key text after two spaces.
            Assert.Contains("ButtonText \"X  Lv1\"", Slot(play));

            // At the cap, a landing hit must neither add experience nor raise the level.
            mastery.level = FormMastery.maxLevel;
            mastery.experience = 0f;
            play.Do("aim 0 1 15", "tap primary", "wait 0.4");     // a whip at the queen, now closer
            Assert.Single(By(play, DamageSource.Primary));
            Assert.Equal(0f, mastery.experience);
            Assert.Equal(FormMastery.maxLevel, mastery.level);
        }

        [Fact]
        public void ASummonsDamageCountsForItsOwnersMastery()
        {
            // The gauge is empty and the form not entered, so utility here is the kabuto's own
            // skill that calls guards.
            var play = Snake(0f, enter: false);
            play.Do("spawn normal 0 0 6", "aim 0 1 6", "tap utility", "wait 1.5");   // the guards

            // Hits are picked by the attacking body's name, because the guards are the attackers
            // and not the kabuto.
            List<DamageReport> slashes = hits.Where(r => r.attackerBody && r.attackerBody.name.Contains("Guard")).ToList();
            Assert.NotEmpty(slashes);
            // The kabuto dealt no utility damage itself, so all the mastery credited must come
            // from the guards.
            Assert.Empty(By(play, DamageSource.Utility));
            // 5% of the guards' damage counts toward their owner's form mastery.
            Assert.Equal(slashes.Sum(r => r.damageDealt) * 0.05f, FormMastery.Of(play.kabuto).experience, 2);
        }
    }
}
