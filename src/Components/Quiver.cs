using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>A short shiver about the object's own right axis, for something that has just been hit.</summary>
    /// <remarks>
    /// Only the rotation is touched; position is left alone. A few degrees of
    /// swing, fading out, is what reads as a hit.
    /// </remarks>
    public class Quiver : MonoBehaviour
    {
        public float strength = 1f;
        private const float length = 0.6f;
        private Quaternion rest;
        private float age;

        private void Start()
        {
            // The rest pose is taken at start, so any other rotation applied during the shiver is
            // overwritten.
            rest = transform.rotation;
        }

        private void Update()
        {
            age += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(age / length);
            // Swings at most four degrees times strength, fading with the square of what is left.
            // Halfway through, the swing is a quarter of that.
            float angle = Mathf.Sin(age * 55f) * 4f * strength * fade * fade;
            transform.rotation = Quaternion.AngleAxis(angle, transform.right) * rest;

            if (fade <= 0f)
            {
                // Put it back before giving the component up,
                // so it settles instead of freezing wherever it was.
                transform.rotation = rest;
                Destroy(this);
            }
        }
    }
}
