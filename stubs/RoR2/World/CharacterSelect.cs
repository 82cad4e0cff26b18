// Stand-in for the game (RoR2): the character-select mannequin slot, showing the chosen survivor's display prefab for a network user.
using UnityEngine;

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
        SurvivorDef survivorDef;

        public Transform mannequinInstanceTransform { get; private set; }

        /// <summary>Setting a survivor replaces the shown display model with a new one of that survivor.</summary>
        public SurvivorDef currentSurvivorDef
        {
            get => survivorDef;
            set
            {
                survivorDef = value;
                if (mannequinInstanceTransform) DestroyImmediate(mannequinInstanceTransform.gameObject);
                mannequinInstanceTransform = null;
                if (!value || !value.displayPrefab) return;
                GameObject shown = Instantiate(value.displayPrefab, transform.position, transform.rotation, transform);
                shown.name = value.displayPrefab.name;
                mannequinInstanceTransform = shown.transform;
            }
        }
    }
}
