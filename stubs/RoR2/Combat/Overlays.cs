// Stand-in for the game's temporary material overlays on character models (TemporaryOverlayManager, TemporaryOverlayInstance) and the model's ragdoll bones (RagdollController).
using UnityEngine;

namespace RoR2
{
    public class TemporaryOverlayInstance
    {
        public GameObject gameObject;
        public float duration = 1f;
        public bool animateShaderAlpha;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;
        public CharacterModel assignedCharacterModel;
        internal float startTime;

        /// <summary>True until its duration has run out (for good once its owner object is gone).</summary>
        public bool isActive => gameObject && Time.time < startTime + duration;

        public void AddToCharacterModel(CharacterModel characterModel)
        {
            assignedCharacterModel = characterModel;
        }
    }

    public static class TemporaryOverlayManager
    {
        /// <summary>A new overlay on the object, its time starting now.</summary>
        public static TemporaryOverlayInstance AddOverlay(GameObject owner)
        {
            return new TemporaryOverlayInstance { gameObject = owner, startTime = Time.time };
        }
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }
}
