using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace KabutoMod.Tests
{
    public class SkillTests
    {
        readonly ITestOutputHelper o;
        public SkillTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Scratch()
        {
            var play = new Play().Ready();
            var wall = new GameObject("Wall");
            wall.layer = LayerIndex.world.intVal;
            wall.transform.position = new Vector3(0f, 2f, 2f);
            wall.AddComponent<BoxCollider>().size = new Vector3(6f, 4f, 1f);
            var motor = play.kabuto.GetComponent<CharacterMotor>();
            o.WriteLine($"radius {motor.capsuleRadius} pos {play.kabuto.transform.position} foot {play.kabuto.footPosition}");
            play.Do("aim 0 1 8", "move 0 1", "hold jump");
            for (int i = 0; i < 30; i++)
            {
                play.Do("wait 0.05");
                o.WriteLine($"{i} pos {play.kabuto.transform.position} v {motor.velocity} g {motor.isGrounded} anti {motor.gravityParameters.channeledAntiGravityGranterCount}");
            }
        }
    }
}
