using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Fades a standing summon out through its shader's _Fade value, rather
    /// than destroying it where it stands.
    /// </summary>
    public class Dissolve : MonoBehaviour
    {
        public float duration = 0.8f;
        private static readonly int fadeProperty = Shader.PropertyToID("_Fade");
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private float age;

        private void Start()
        {
            // Renderers are gathered once, so children added later are not faded.
            renderers = GetComponentsInChildren<Renderer>();
            block = new MaterialPropertyBlock();
        }

        private void Update()
        {
            age += Time.deltaTime;

            // 1 at rest, 0 at the end.
            float still = 1f - Mathf.Clamp01(age / duration);
            foreach (Renderer item in renderers)
            {
                if (!item)
                {
                    continue;
                }
                // Reading the block first keeps any other values already set on the renderer.
                item.GetPropertyBlock(block);
                block.SetFloat(fadeProperty, still);
                item.SetPropertyBlock(block);
            }

            // With duration 0.8, _Fade is 0.5 at 0.4 seconds. The whole object is destroyed once
            // it reaches 0.
            if (still <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
