using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>Grows an object from a small size to full scale, so it appears rather than popping.</summary>
    public class ScaleIn : MonoBehaviour
    {
        public float duration = 0.2f;
        public float startScale = 0.35f;
        public float delay;
        private Vector3 fullScale;
        private float age;

        private void Awake()
        {
            // The authored scale is taken once, so re-enabling does not grow from an already
            // shrunk size.
            fullScale = transform.localScale;
        }

        private void OnEnable()
        {
            age = 0f;
            Apply();
        }

        private void Update()
        {
            // Stops touching the transform once fully grown.
            if (age >= duration + delay)
            {
                return;
            }
            age += Time.deltaTime;
            Apply();
        }

        private void Apply()
        {
            // Eased out, so it settles instead of growing linearly.
            float k = Mathf.Clamp01((age - delay) / duration);
            // Until the delay has passed, k is 0 and startScale holds. At k 0.5, eased is 0.75, so
            // with startScale 0.35 the size is 0.8375 of full.
            float eased = 1f - (1f - k) * (1f - k);
            transform.localScale = fullScale * Mathf.Lerp(startScale, 1f, eased);
        }
    }
}
