using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Runs a bit of work after a delay without needing a MonoBehaviour to
    /// hang it off.
    /// </summary>
    /// <remarks>
    /// Ticking a static list off the fixed update keeps all of that in one
    /// place instead of a coroutine per effect.
    /// </remarks>
    public static class Later
    {
        private static bool hooked;
        private static readonly List<Pending> pending = new List<Pending>();

        public static int Waiting
        {
            get { return pending.Count; }
        }

        // Counts of what is happening, for telling in a log whether this ran at all.
        public static int ticks;
        public static int ran;

        public static void Do(float seconds, Action action)
        {
            if (action == null)
            {
                return;
            }

            // Hooks once, on first use. Clearing the list when a run ends keeps pending work from
            // running in the next run.
            if (!hooked)
            {
                hooked = true;
                RoR2Application.onFixedUpdate += Tick;
                Run.onRunDestroyGlobal += delegate { pending.Clear(); };
            }

            // A zero or negative delay runs the action at once, inside this call.
            if (seconds <= 0f)
            {
                Safe(action);
                return;
            }

            // The due time is on the fixed clock, the same one Tick reads.
            pending.Add(new Pending { at = Time.fixedTime + seconds, action = action });
        }

        private static void Tick()
        {
            ticks++;
            if (pending.Count == 0)
            {
                return;
            }

            float now = Time.fixedTime;
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].at > now)
                {
                    continue;
                }
                Action action = pending[i].action;
                // The entry is removed before it runs, and the index steps back so the next entry
                // is not skipped. An action that throws or schedules more is never run twice.
                pending.RemoveAt(i);
                i--;
                Safe(action);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so one failing action cannot stop the rest of the tick.
        /// ran counts attempts, including ones that throw.
        /// </summary>
        private static void Safe(Action action)
        {
            try
            {
                ran++;
                action();
            }
            catch (Exception ex)
            {
                Log.Error("Later: " + ex);
            }
        }

        private struct Pending
        {
            public float at;
            public Action action;
        }
    }
}
