// Stand-in for the Unity engine: the Animator as plain data (parameters, the state played per layer with its fade, speed).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    /// <summary>
    /// A controller's layers (in order, each with its states and their clip lengths in seconds, 0 for a state
    /// without a clip) and parameters; both lists are stand-in only (filled by AssetBundle or by the host).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public class Layer
        {
            public string name;
            public Dictionary<string, float> states = new Dictionary<string, float>();
        }

        public List<Layer> layers = new List<Layer>();
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
    }

    public struct AnimatorStateInfo
    {
        internal string state, layer;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => state != null && (name == state || name == layer + "." + state);
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; internal set; }
        public float duration { get; internal set; }
    }

    public class Animator : Behaviour
    {
        class Run { public string state; public float start; }

        class LayerRun
        {
            public Run current, next;
            public float fadeStart, fadeDuration;
        }

        // Kept per animator; a copied component (Instantiate) copies it on first use.
        class Data
        {
            public Animator owner;
            public Dictionary<int, float> values = new Dictionary<int, float>();
            public Dictionary<int, LayerRun> layers = new Dictionary<int, LayerRun>();
            public float clock, last = Time.time;

            public Data For(Animator animator)
            {
                if (owner == animator) return this;
                var copy = new Data { owner = animator, values = new Dictionary<int, float>(values), clock = clock, last = last };
                foreach (var pair in layers)
                    copy.layers[pair.Key] = new LayerRun { current = pair.Value.current, next = pair.Value.next, fadeStart = pair.Value.fadeStart, fadeDuration = pair.Value.fadeDuration };
                return copy;
            }
        }

        Data own;
        float rate = 1f;
        Data D => own = own == null ? new Data { owner = this } : own.For(this);

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed
        {
            get => rate;
            set { Now(); rate = value; }
        }

        // The animator's own clock: time scaled by speed, still while disabled.
        float Now()
        {
            Data d = D;
            // Only the enabled flag stops this clock, so it keeps running while the object is
            // inactive, when Unity would not advance the Animator. A disabled Animator here also
            // resumes where it paused, while Unity by default resets its state on disable.
            d.clock += (Time.time - d.last) * (enabled ? rate : 0f);
            d.last = Time.time;
            return d.clock;
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char c in name)
            {
                crc ^= c;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        // Parameters
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController ? runtimeAnimatorController.parameters.ToArray() : new AnimatorControllerParameter[0];
        /// <summary>
        /// Any name is stored, with no check against the controller's parameters and no effect on
        /// playback; Unity warns when the parameter does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => D.values[StringToHash(name)] = value;

        // Layers
        List<RuntimeAnimatorController.Layer> Layers => runtimeAnimatorController ? runtimeAnimatorController.layers : new List<RuntimeAnimatorController.Layer>();
        public int GetLayerIndex(string layerName) => Layers.FindIndex(l => l.name == layerName);
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < Layers.Count ? Layers[layerIndex].name : null;
        public float GetLayerWeight(int layerIndex) => GetLayerName(layerIndex) != null ? 1f : 0f;   // every layer at full weight

        public bool HasState(int layerIndex, int stateID)
        {
            string layer = GetLayerName(layerIndex);
            if (layer == null) return false;
            foreach (string state in Layers[layerIndex].states.Keys)
                if (StringToHash(state) == stateID || StringToHash(layer + "." + state) == stateID) return true;
            return false;
        }

        LayerRun LayerPlay(int layer)
        {
            Data d = D;
            if (!d.layers.TryGetValue(layer, out LayerRun play)) d.layers[layer] = play = new LayerRun();
            return play;
        }

        // The layer a state plays on: the one given, else the first listing it, else 0.
        int LayerOf(string state, int layer)
        {
            if (layer >= 0) return layer;
            int found = Layers.FindIndex(l => l.states.ContainsKey(state));
            return found < 0 ? 0 : found;
        }

        // Clip length of a state in seconds (0 when it has no clip or is not listed).
        float ClipLength(int layer, string state)
            => layer >= 0 && layer < Layers.Count && state != null && Layers[layer].states.TryGetValue(state, out float length) ? length : 0f;

        LayerRun Settled(int layer)
        {
            LayerRun play = LayerPlay(layer);
            float now = Now();
            if (play.next != null && now - play.fadeStart >= play.fadeDuration)
            {
                play.current = play.next;
                play.next = null;
            }
            return play;
        }

        void Begin(string state, int layer, float offsetSeconds, float fade)
        {
            LayerRun play = Settled(layer);
            var run = new Run { state = state, start = Now() - offsetSeconds };
            if (fade <= 0f || play.current == null)
            {
                play.current = run;
                play.next = null;
            }
            else
            {
                play.next = run;
                play.fadeStart = Now();
                play.fadeDuration = fade;
            }
        }

        float Length(int layer, string state) { float l = ClipLength(layer, state); return l > 0f ? l : 1f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layer = LayerOf(stateName, layer);
            Begin(stateName, layer, float.IsInfinity(normalizedTime) ? 0f : normalizedTime * Length(layer, stateName), 0f);
        }

        /// <summary>
        /// normalizedTransitionTime is ignored, so every fade starts at its beginning, whereas
        /// Unity starts the transition at that point.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
            => Begin(stateName, LayerOf(stateName, layer), fixedTimeOffset, fixedTransitionDuration);

        AnimatorStateInfo Info(int layer, Run run)
        {
            if (run == null) return default;
            float length = Length(layer, run.state);
            return new AnimatorStateInfo { state = run.state, layer = GetLayerName(layer), length = length, normalizedTime = (Now() - run.start) / length };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(layerIndex, Settled(layerIndex).current);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(layerIndex, Settled(layerIndex).next);
        public bool IsInTransition(int layerIndex) => Settled(layerIndex).next != null;

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            LayerRun play = Settled(layerIndex);
            return play.next == null ? default : new AnimatorTransitionInfo { duration = play.fadeDuration, normalizedTime = (Now() - play.fadeStart) / play.fadeDuration };
        }

        /// <summary>
        /// A state counts at most one clip here, while Unity counts every clip a state plays, as in
        /// a blend tree.
        /// </summary>
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => ClipLength(layerIndex, Settled(layerIndex).current?.state) > 0f ? 1 : 0;
        public int GetNextAnimatorClipInfoCount(int layerIndex) => ClipLength(layerIndex, Settled(layerIndex).next?.state) > 0f ? 1 : 0;
    }
}
