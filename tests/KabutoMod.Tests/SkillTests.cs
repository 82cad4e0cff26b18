// Kabuto's spawn intro, wall climbing, Snakes of Command (the stepped primary, its darts and mark)
// and Hidden Snakes (the secondary's planted trap), played through the example's session.
using System.Collections.Generic;
using System.Linq;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Components;
using KabutoMod.Survivors.Kabuto.SkillStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace KabutoMod.Tests
{
    public class SkillTests
    {
        const string tick = "wait 0.0166667";

        static EntityStateMachine Machine(Play play, string name) => EntityStateMachine.FindByCustomName(play.kabuto.gameObject, name);

        static Animator ModelAnimator(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<Animator>();

        static bool Playing(Animator animator, string layer, string state)
        {
            int index = animator.GetLayerIndex(layer);
            return animator.GetCurrentAnimatorStateInfo(index).IsName(state) || animator.GetNextAnimatorStateInfo(index).IsName(state);
        }

        static CoffinRise[] Coffins() => Object.FindObjectsOfType<CoffinRise>();

        // A block of world geometry, tilted about x by the given degrees (positive leans its -z face up).
        static GameObject Block(Vector3 center, Vector3 size, float tilt = 0f)
        {
            var block = new GameObject("Block") { layer = LayerIndex.world.intVal };
            block.transform.position = center;
            block.transform.rotation = Quaternion.Euler(tilt, 0f, 0f);
            block.AddComponent<BoxCollider>().size = size;
            return block;
        }

        static CharacterBody Spawn(Play play, string command)
        {
            var before = CharacterBody.readOnlyInstancesList.ToList();
            play.Do(command);
            return CharacterBody.readOnlyInstancesList.Except(before).Single();
        }

        static void NoCrits(Play play)
        {
            play.kabuto.baseCrit = 0f;
            play.kabuto.RecalculateStats();
        }

        // Speed up a wall: the move speed with the sprint factor, times 1.25.
        static float ClimbSpeed(CharacterBody body) => body.moveSpeed * body.sprintingSpeedMultiplier * 1.25f;

        static int AntiGravity(CharacterMotor motor) => motor.gravityParameters.channeledAntiGravityGranterCount;

        // --- The spawn intro ---

        [Fact]
        public void IntroRaisesCoffinsPosesAndKeepsHimInvincibleUntilItEnds()
        {
            var play = new Play();
            CharacterBody body = play.kabuto;
            EntityStateMachine machine = Machine(play, "Body");
            Animator animator = ModelAnimator(body);

            play.Do("wait 1");
            Assert.IsType<KabutoIntro>(machine.state);
            Assert.Equal(3, Coffins().Length);
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            float health = body.healthComponent.health;
            body.healthComponent.TakeDamage(new DamageInfo { damage = 50f, position = body.corePosition });
            Assert.Equal(health, body.healthComponent.health);

            play.Do("wait 2");
            Assert.True(Playing(animator, "FullBody, Override", "IntroPose"));
            // Snakes coiled over his body (six once the placeholder rig's arm bones match the names asked).
            Assert.Equal(6, Object.FindObjectsOfType<PoseSnake>().Length);

            play.Do("wait 4");
            Assert.IsType<KabutoMain>(machine.state);
            Assert.False(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.Empty(Coffins());
        }

        [Fact]
        public void IntroIsSkippedByInputOnlyAfter1_3sOfTheShow()
        {
            var play = new Play();
            EntityStateMachine machine = Machine(play, "Body");
            play.Do("hold jump", "wait 1.2");
            Assert.IsType<KabutoIntro>(machine.state);

            play.Do("wait 0.5");
            Assert.IsType<KabutoMain>(machine.state);
            Assert.False(play.kabuto.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // The skip sinks every coffin raised, and each removes itself once under.
            Assert.Equal(3, Coffins().Length);
            Assert.All(Coffins(), coffin => Assert.True(coffin.sinkAt >= 0f));
            play.Do("wait 1");
            Assert.Empty(Coffins());
        }

        [Fact]
        public void IntroLeavesOutACoffinWithAWallInTheWay()
        {
            var play = new Play();
            Block(new Vector3(0f, 2f, -3f), new Vector3(4f, 4f, 1f)); // where the coffin behind him would stand
            play.Do("wait 1");
            CoffinRise[] coffins = Coffins();
            Assert.Equal(2, coffins.Length);
            Assert.All(coffins, coffin => Assert.True(coffin.transform.position.z > 0f));
        }

        // --- Wall climbing ---

        [Fact]
        public void HeldJumpClimbsTheStagesWallAndTheLedgeHandsHimUpOntoIt()
        {
            var play = new Play().Ready();
            CharacterBody body = play.kabuto;
            var motor = body.GetComponent<CharacterMotor>();
            Animator animator = ModelAnimator(body);
            float climbSpeed = ClimbSpeed(body);

            // Walked up to the stage's wall (face at x 20, top at 10), then a held jump
            play.Do("aim 30 1 0", "move 1 0", "wait 2.3", "hold jump");
            bool climbed = false, wasClimbing = false;
            Vector3? boost = null;
            for (int i = 0; i < 120; i++)
            {
                play.Do(tick);
                bool climbing = AntiGravity(motor) == 1;
                if (climbing && Mathf.Abs(motor.velocity.y - climbSpeed) < 0.5f && Playing(animator, "Wall, Override", "WallRun")) climbed = true;
                if (wasClimbing && !climbing && boost == null) boost = motor.velocity;
                wasClimbing = climbing;
            }
            Assert.True(climbed);
            Assert.NotNull(boost);
            // Up at climb speed and over by half the move speed (the stick alone pushes 1).
            Assert.Equal(climbSpeed, boost.Value.y, 0);
            Assert.True(boost.Value.x > 3f, "ledge boost forward " + boost.Value.x);
            Assert.True(motor.isGrounded);
            Assert.Equal(10f, body.footPosition.y, 1);
            Assert.True(body.footPosition.x > 20f);
        }

        // Pushing into the wall climbs, pulling away climbs down, steering across runs along it.
        [Theory]
        [InlineData(0f, 1f, 1f, 0f)]
        [InlineData(0f, -1f, -1f, 0f)]
        [InlineData(1f, 0f, 0f, 1f)]
        public void ClimbFollowsTheMoveInputSplitAgainstTheWall(float moveX, float moveZ, float up, float side)
        {
            var play = new Play().Ready();
            var motor = play.kabuto.GetComponent<CharacterMotor>();
            Block(new Vector3(0f, 10f, 4f), new Vector3(30f, 20f, 4f));
            float climbSpeed = ClimbSpeed(play.kabuto);

            play.Do("aim 0 1 8", "move 0 1", "hold jump", "wait 0.6");
            Assert.Equal(1, AntiGravity(motor));
            play.Do($"move {moveX} {moveZ}", "wait 0.35");
            Assert.Equal(1, AntiGravity(motor));
            Assert.Equal(up * climbSpeed, motor.velocity.y, 0);
            Assert.Equal(side * climbSpeed, motor.velocity.x, 0);
        }

        // A jump pressed in the air against a wall starts a climb without spending the air jump;
        // letting go of it ends the climb.
        [Fact]
        public void AirJumpPressAgainstAWallClimbsInsteadOfJumping()
        {
            var play = new Play().Ready();
            var motor = play.kabuto.GetComponent<CharacterMotor>();
            Block(new Vector3(0f, 6f, 4f), new Vector3(6f, 12f, 4f));

            play.Do("aim 0 1 8", "move 0 1", "tap jump", "wait 0.3");
            Assert.Equal(1, motor.jumpCount);
            Assert.Equal(0, AntiGravity(motor));
            play.Do("hold jump", "wait 0.1");
            Assert.Equal(1, AntiGravity(motor));
            Assert.Equal(1, motor.jumpCount);

            play.Do("release jump", "wait 0.1");
            Assert.Equal(0, AntiGravity(motor));
        }

        // A surface tilted more than about 53 degrees from flat is a wall; a steep ramp (normal 0.64 up) is not.
        [Theory]
        [InlineData(0f, true)]
        [InlineData(40f, false)]
        public void OnlyASteepEnoughSurfaceIsClimbed(float tilt, bool climbs)
        {
            var play = new Play().Ready();
            var motor = play.kabuto.GetComponent<CharacterMotor>();
            // A face leaning back by the tilt, met at chest height at the top of his jump.
            Quaternion lean = Quaternion.Euler(tilt, 0f, 0f);
            Block(new Vector3(0f, 4.7f, 2.6f) + lean * Vector3.forward * 2f, new Vector3(6f, 4.6f, 4f), tilt);

            play.Do("aim 0 1 8", "move 0 1", "hold jump");
            bool climbed = false;
            for (int i = 0; i < 60; i++)
            {
                play.Do(tick);
                climbed |= AntiGravity(motor) == 1;
            }
            Assert.Equal(climbs, climbed);
        }

        // --- Snakes of Command, the primary ---

        [Fact]
        public void DartHitsTheEnemyUnderTheCrosshairAndMarksIt()
        {
            var play = new Play().Ready();
            NoCrits(play);
            CharacterBody lemurian = Spawn(play, "spawn normal 0 0 10");
            float health = lemurian.healthComponent.health;

            play.Do("aim 1 1 10", "tap primary", "wait 0.3"); // a little off: the crosshair target still draws the dart
            Assert.InRange(health - lemurian.healthComponent.health, 2.2f * play.kabuto.damage - 0.5f, 2.2f * play.kabuto.damage); // less its regen
            Assert.True(lemurian.HasBuff(KabutoBuffs.markBuff));

            play.Do("wait 4");
            Assert.False(lemurian.HasBuff(KabutoBuffs.markBuff));
        }

        [Fact]
        public void DartAimedWideOfTheCrosshairConeMissesAndMarksNothing()
        {
            var play = new Play().Ready();
            CharacterBody lemurian = Spawn(play, "spawn normal 0 0 10");
            play.Do("aim 5 1 10", "tap primary", "wait 0.3");
            Assert.Equal(lemurian.healthComponent.fullHealth, lemurian.healthComponent.health);
            Assert.False(lemurian.HasBuff(KabutoBuffs.markBuff));
        }

        // The stepped skill: each use hands the next step (0..3, then round) to the throw, the combo
        // survives throws longer than the grace, a pause in the main state shorter than the grace
        // keeps it, a longer one restarts it at 0.
        [Fact]
        public void DartStepAdvancesPerThrowAndRestartsAfterTheGrace()
        {
            var play = new Play().Ready();
            EntityStateMachine weapon = Machine(play, "Weapon");
            var steps = new List<int>();
            object last = null;
            void Watch(float seconds)
            {
                for (float t = 0f; t < seconds; t += 1f / 60f)
                {
                    play.Do(tick);
                    if (weapon.state is SnakeDarts darts && darts != last) { steps.Add(darts.step); last = darts; }
                }
            }
            void UntilIdle() { while (!weapon.IsInMainState()) play.Do(tick); }

            play.Do("aim 0 1 10", "hold primary");
            Watch(2.3f);
            play.Do("release primary");
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, steps);

            UntilIdle();
            play.Do("wait 0.3", "hold primary");
            Watch(0.1f);
            play.Do("release primary");
            Assert.Equal(1, steps.Last());

            UntilIdle();
            play.Do("wait 0.7", "hold primary");
            Watch(0.1f);
            Assert.Equal(0, steps.Last());
        }

        // --- Hidden Snakes, the secondary ---

        [Fact]
        public void HiddenSnakeStaysWhereItLandsAndBitesAndRootsAnEnemyComingNear()
        {
            var play = new Play().Ready();
            NoCrits(play);
            play.Do("aim 0 0 6", "tap secondary", "wait 0.5");
            BuriedSnake snake = BuriedSnake.Of(play.kabuto.gameObject).Single();
            Assert.True(snake.GetComponent<ProjectileStickOnImpact>().stuck);
            Assert.InRange(snake.transform.position.z, 4.5f, 6.1f); // a shallow lob lands its collider a little short

            CharacterBody lemurian = Spawn(play, "spawn normal 0 0 14");
            play.Do("wait 1.2");
            Assert.InRange(lemurian.healthComponent.fullHealth - lemurian.healthComponent.health, 4f * play.kabuto.damage - 0.5f, 4f * play.kabuto.damage);
            Assert.True(lemurian.HasBuff(KabutoBuffs.rootBuff));
            Assert.Equal(0f, lemurian.moveSpeed);
        }

        // Bosses are bitten but never rooted; a wall between the snake and its prey keeps it back.
        [Theory]
        [InlineData("normal", false, true, true)]
        [InlineData("boss", false, true, false)]
        [InlineData("normal", true, false, false)]
        public void HiddenSnakeBitesOnlyInTheOpenAndRootsNoBoss(string kind, bool wall, bool bitten, bool rooted)
        {
            var play = new Play().Ready();
            play.Do("aim 0 0 6", "tap secondary", "wait 0.5");
            if (wall) Block(new Vector3(2f, 2f, 6f), new Vector3(0.5f, 4f, 8f));
            CharacterBody enemy = Spawn(play, $"spawn {kind} 4 0 6");
            play.Do("wait 0.8");
            Assert.Equal(bitten, enemy.healthComponent.health < enemy.healthComponent.fullHealth);
            Assert.Equal(rooted, enemy.HasBuff(KabutoBuffs.rootBuff));
        }

        // The dart's mark puts an enemy ahead of a nearer unmarked one (both held still).
        [Fact]
        public void HiddenSnakeBitesAMarkedEnemyBeforeANearerOne()
        {
            var play = new Play().Ready();
            CharacterBody near = Spawn(play, "spawn normal 2 0 6"), far = Spawn(play, "spawn normal -4 0 6");
            near.master.GetComponent<BaseAI>().enabled = far.master.GetComponent<BaseAI>().enabled = false;
            play.Do("aim -4 1 6", "tap primary", "wait 0.6");
            Assert.True(far.HasBuff(KabutoBuffs.markBuff));

            play.Do("aim 0 0 6", "tap secondary", "wait 1");
            Assert.True(far.HasBuff(KabutoBuffs.rootBuff));
            Assert.False(near.HasBuff(KabutoBuffs.rootBuff));
            Assert.Equal(near.healthComponent.fullHealth, near.healthComponent.health);
        }

        [Fact]
        public void AFifthHiddenSnakePushesOutTheOldest()
        {
            var play = new Play().Ready();
            GenericSkill secondary = play.kabuto.skillLocator.secondary;
            var planted = new List<BuriedSnake>();
            for (int i = 0; i < 5; i++)
            {
                secondary.stock = 1;
                play.Do($"aim {i * 2 - 4} 0 6", "tap secondary", "wait 0.6");
                planted.Add(BuriedSnake.Of(play.kabuto.gameObject).Last());
            }
            play.Do(tick);
            Assert.Equal(planted.Skip(1), BuriedSnake.Of(play.kabuto.gameObject));
            Assert.False(planted[0]);
        }
    }
}
