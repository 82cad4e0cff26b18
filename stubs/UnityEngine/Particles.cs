// Stand-in for the Unity engine: particle systems as plain data (settings and the playing state, no particles).
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set { constantMin = constantMax = value; mode = ParticleSystemCurveMode.Constant; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; mode = ParticleSystemCurveMode.TwoConstants; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Settings belong to one system; a copied component (Instantiate) copies them on first use.
        internal class Settings
        {
            public ParticleSystem owner;
            public float duration = 5f, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true, emission = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rateOverTime = 10f;
            public MinMaxGradient startColor = Color.white;
            public Settings For(ParticleSystem system) => owner == system ? this : Copy(system);
            Settings Copy(ParticleSystem system) { var copy = (Settings)MemberwiseClone(); copy.owner = system; return copy; }
        }

        public struct MainModule
        {
            internal Settings s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
        }

        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get => s.emission; set => s.emission = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        Settings own;
        Settings settings => own = own == null ? new Settings { owner = this } : own.For(this);
        bool? playing;
        bool emitting = true;

        public MainModule main => new MainModule { s = settings };
        public EmissionModule emission => new EmissionModule { s = settings };

        /// <summary>Playing once played, or from the start when it plays on awake and its object is active.</summary>
        public bool isPlaying => playing ?? (settings.playOnAwake && gameObject.activeInHierarchy);
        public bool isEmitting => isPlaying && emitting;
        public bool isStopped => !isPlaying;
        public bool isPaused { get; private set; }
        public float time { get; set; }

        public void Play(bool withChildren = true) => Each(withChildren, p => { p.playing = true; p.emitting = true; p.isPaused = false; });
        public void Pause(bool withChildren = true) => Each(withChildren, p => { p.playing = false; p.isPaused = true; });

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
            => Each(withChildren, p => { p.playing = false; p.emitting = false; p.isPaused = false; p.time = 0f; });

        void Each(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
