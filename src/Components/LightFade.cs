/*
 * Dims a light from the intensity it had at Awake down to zero over duration seconds, restoring
 * the full value each time the object is re-enabled so a pooled effect starts bright again; AddTo
 * attaches one to every light under a prefab.
 */
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>Quiets a pooled effect's light over its life, since pooled lights do not follow EffectData intensity.</summary>
    public class LightFade : MonoBehaviour
    {
        public float duration = 0.3f;
        private Light lightSource;
        private float intensity;
        private float age;

        private void Awake()
        {
            lightSource = GetComponent<Light>();
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        private void OnEnable()
        {
            age = 0f;
            if (lightSource)
            {
                lightSource.intensity = intensity;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (lightSource)
            {
                // Linear: with duration 0.3, at 0.15 seconds the light is at half its starting
                // intensity, and from 0.3 on it stays at zero.
                lightSource.intensity = intensity * Mathf.Clamp01(1f - age / duration);
            }
        }

        public static void AddTo(GameObject prefab, float duration)
        {
            if (!prefab) { return; }
            // Passing true also reaches lights on inactive children.
            foreach (Light light in prefab.GetComponentsInChildren<Light>(true))
            {
                light.gameObject.AddComponent<LightFade>().duration = duration;
            }
        }
    }
}
