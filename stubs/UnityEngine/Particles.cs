// Stand-in for the Unity engine: particle systems as plain data (whether they play; no particles).
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        bool stopped;

        /// <summary>Playing from the start (play on awake) until stopped, and again once played.</summary>
        public bool isPlaying => !stopped && gameObject.activeInHierarchy;

        public void Play(bool withChildren = true) => Each(withChildren, p => p.stopped = false);

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
            => Each(withChildren, p => p.stopped = true);

        void Each(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
