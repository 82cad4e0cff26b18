using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto {
    // Layer, parameter and state names of the character's Animator, and the throw cycle.
    public static class KabutoAnimator {
        public const string FullBody = "FullBody, Override";
        public const string Rate = "Roll.playbackRate";
        public const string Gesture = "Gesture, Override";
        public const string GestureRate = "ThrowBomb.playbackRate";

        // The face's own layer.
        public const string FaceLayer = "Face, Override";
        public const string Snake = "Snake";

        // The throw cycle is four segments of 24 frames at 30 fps.
        public const int throwSegments = 4;
        public const float throwSegmentFrames = 24f;
        public const float throwReleaseShare = 0.41666666f;
        public const string ThrowFast = "ThrowFast";
        public static readonly string[] StrikeStates = { "SnakeStrike1", "SnakeStrike2", "SnakeStrike3" };
        public static readonly string[] AirStrikeStates = { "SnakeAirStrike1", "SnakeAirStrike2" };
        public const string ThrowCycle = "ThrowCycle";

        // The clip lengths at their own authored speeds, seconds.
        static readonly Dictionary<string, float> clipLengths = new Dictionary<string, float> { ["EdoTensei"] = 17 / 30f, ["GuardSeal"] = 17 / 30f, ["Transform"] = 1f, ["IntroPoseIn"] = 14 / 30f, ["SnakeStrike1"] = 16 / 30f, ["SnakeStrike2"] = 20 / 30f, ["SnakeStrike3"] = 26 / 30f, ["SnakeAirStrike1"] = 14 / 30f, ["SnakeAirStrike2"] = 20 / 30f, ["SnakeNest"] = 30 / 30f, ["SnakeHakugeki"] = 45 / 30f, ["SnakeRevert"] = 11 / 30f, ["SnakeDashF"] = 24 / 30f, ["SnakeDashB"] = 24 / 30f, ["SnakeDashL"] = 24 / 30f, ["SnakeDashR"] = 24 / 30f };
        const float wholeSweepUntil = 1.5f; // attack speeds up to this play the whole throw

        // Attack speeds from this on play only the fast flick.
        const float allFlickFrom = 3f;

        // Plays the throw segment for the given index, scaled to the duration.
        public static void PlayThrow(Animator animator, int index, float duration, float attackSpeed) {
            if (!animator) return;
            int layer = animator.GetLayerIndex(Gesture);
            if (layer < 0) return;

            // A segment is 24 frames, which is 0.8 s at rate 1. This rate plays one segment in
            // exactly the given duration, so 0.4 s gives a rate of 2.
            animator.SetFloat(GestureRate, 0.8f / duration);
            // This is 0 up to 1.5 attack speed and 1 from 3 on. An attack speed of 2.25 gives 0.5.
            animator.SetFloat(ThrowFast, Mathf.InverseLerp(wholeSweepUntil, allFlickFrom, attackSpeed));
            // Index 6 gives 6 % 4 / 4 = 0.5, the start of the third segment.
            float segmentStart = index % throwSegments / (float)throwSegments;
            var state = animator.GetCurrentAnimatorStateInfo(layer);
            // Already in the cycle at about the right point: leave it running rather than restart it.
            bool inCycle = state.IsName(ThrowCycle) && !animator.IsInTransition(layer);
            // DeltaAngle handles the wrap, so 0.98 and 0.0 count as 0.02 apart. Anything within
            // 0.04 of a cycle is left alone.
            if (inCycle && Mathf.Abs(Mathf.DeltaAngle((state.normalizedTime % 1f) * 360f, segmentStart * 360f)) / 360f < 0.04f) return;
            // The fade is 0.06 s when already in the cycle and 0.1 s otherwise, never more than
            // 30% of the duration. The offset is in seconds, so index 2 starts 0.5 * 4 * 0.8 = 1.6
            // s in.
            animator.CrossFadeInFixedTime(ThrowCycle, Mathf.Min(inCycle ? 0.06f : 0.1f, duration * 0.3f), layer, segmentStart * throwSegments * (throwSegmentFrames / 30f));
        }

        public static bool Throwing(Animator animator, out int layer) {
            layer = animator ? animator.GetLayerIndex(Gesture) : -1;
            // This is false while the layer is still fading into or out of the cycle.
            return layer >= 0 && animator.GetCurrentAnimatorStateInfo(layer).IsName(ThrowCycle) && !animator.IsInTransition(layer);
        }

        /// <summary>
        /// An unknown clip name gives 1 second.
        /// </summary>
        public static float ClipLength(string clip) => clipLengths.TryGetValue(clip, out var length) ? length : 1f;
    }
}
