/*
 * Rocks the object about its own up axis, at most 6 degrees each way and 3.5 cycles a second,
 * around the rotation it had on its first LateUpdate after enabling.
 */
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    // A gentle side-to-side sway about the rotation it started with.

    public class SnakeSlither : MonoBehaviour
    {
        private const float angle = 6f;
        private const float rate = 3.5f;

        private Quaternion baseRotation;
        private bool started;
        private float phase;

        private void OnEnable()
        {
            started = false;
            // A random start keeps several copies out of step.
            phase = Random.value;
        }

        private void LateUpdate()
        {
            if (!started)
            {
                // Retaken after each enable, so a new base is picked up.
                baseRotation = transform.rotation;
                started = true;
            }
            phase += rate * Time.deltaTime;
            transform.rotation = baseRotation
                * Quaternion.AngleAxis(Mathf.Sin(phase * 2f * Mathf.PI) * angle, Vector3.up);
        }
    }
}
