// Stand-in for the game's Util helpers: sounds through AkSoundEngine, rolls, raycasts that skip the caster, safe rotations.
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        public static void PlaySound(string soundString, GameObject gameObject)
        {
            if (!string.IsNullOrEmpty(soundString)) AkSoundEngine.PostEvent(soundString, gameObject);
        }

        /// <summary>
        /// The effectOriginMaster argument is ignored in this stub, so the roll never uses luck;
        /// the game's CheckRoll rolls again using that master's luck.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
        {
            return percentChance > 0f && Random.Range(0f, 100f) < percentChance;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        /// <summary>The nearest hit along the ray that is not one of the body's own colliders or hurtboxes.</summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (RaycastHit hit in Physics.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance))
            {
                if (bodyObject && IsPartOf(hit.collider, bodyObject)) continue;
                hitInfo = hit;
                return true;
            }
            hitInfo = default(RaycastHit);
            return false;
        }

        private static bool IsPartOf(Collider collider, GameObject bodyObject)
        {
            if (!collider) return false;
            if (collider.transform == bodyObject.transform || collider.transform.IsChildOf(bodyObject.transform)) return true;
            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            return hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == bodyObject;
        }
    }
}
