using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>Lets a looping effect run for a while and then let go of its emitters, instead of for its whole life.</summary>
    public class LoopFor : MonoBehaviour
    {
        public float duration = 1f;
        private float age;
        private bool stopped;

        private void Start()
        {
            // The spawner can pass a duration through the effect data.
            EffectComponent effect = GetComponent<EffectComponent>();
            // Only a positive genericFloat overrides the default duration.
            if (effect && effect.effectData != null && effect.effectData.genericFloat > 0f)
            {
                duration = effect.effectData.genericFloat;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // stopped keeps Update from calling Stop more than once.
            if (stopped || age < duration)
            {
                return;
            }
            Stop();
        }

        // Public so the thing that spawned this can say "enough, now" as well.
        public void Stop()
        {
            stopped = true;
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            {
                // StopEmitting lets particles already emitted finish their lives instead of
                // vanishing. Only active children are found.
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            // Any light it carries fades out with the rest.
            foreach (Light light in GetComponentsInChildren<Light>())
            {
                // LightFade reads the intensity when it is added, so the fade starts from the
                // light's current brightness.
                light.gameObject.AddComponent<LightFade>().duration = 0.5f;
            }
        }
    }
}
