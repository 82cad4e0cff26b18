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

        /// <summary>
        /// Here this only records the model, unlike the game, where it also attaches the overlay so
        /// the model draws it.
        /// </summary>
        public void AddToCharacterModel(CharacterModel characterModel)
        {
            assignedCharacterModel = characterModel;
        }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject owner)
        {
            return new TemporaryOverlayInstance { gameObject = owner };
        }
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }
}
