// Plays the mod as the example joins it: the game booted once with the plugin, then a new run as
// the mod's survivor for each test, driven by the example's commands.
using System.IO;
using KabutoExample;
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KabutoMod.Tests
{
    public class Play
    {
        public readonly StringWriter screen = new StringWriter();
        public readonly Session session;

        public Play()
        {
            // Crits and the other rolls come out the same in every run.
            UnityEngine.Random.InitState(1);
            session = new Session(screen);
            session.Start();
        }

        public CharacterBody kabuto => session.player;

        /// <summary>Runs the example's commands, one a line.</summary>
        public Play Do(params string[] lines)
        {
            foreach (string line in lines) session.Run(line);
            return this;
        }

        /// <summary>Skips the spawn intro: waits until the body is in its main state.</summary>
        public Play Ready()
        {
            for (int i = 0; i < 100 && !kabuto.GetComponent<EntityStateMachine>().IsInMainState(); i++) Do("wait 0.1");
            return this;
        }
    }
}
