// Stand-in for the Unity engine: particle systems as plain data (no particles; Play and Stop change nothing).
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public void Play(bool withChildren = true) { }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }
    }

    public class ParticleSystemRenderer : Renderer { }
}
