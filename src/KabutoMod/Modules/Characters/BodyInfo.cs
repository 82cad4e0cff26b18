using RoR2;
using UnityEngine;

namespace KabutoMod.Modules.Characters
{
    // What the body prefab is given: its names, looks on the select screen and base stats.
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float damage = 12f;
        public float moveSpeed = 7f;
        public int jumpCount = 1;
    }

    // A character's item display rules, applied to its model.
    public abstract class ItemDisplaysBase
    {
        public abstract void SetItemDisplays(CharacterModel characterModel);
    }
}
