// Stand-in for the game (RoR2): content definitions (buffs, items, elites, survivors, unlockables, skins, network sounds) and the base content holders.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public enum ItemIndex { None = -1 }

    public enum SurvivorIndex { None = -1 }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }

    public enum ItemTag
    {
        Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, Scrap,
        BrotherBlacklist, CannotSteal, CannotCopy, CannotDuplicate, WorldUnique, InteractableRelated, HoldoutZoneRelated,
        OnStageBeginEffect
    }

    public class EliteDef : ScriptableObject
    {
        public Color color = Color.white;
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;
        public EliteDef eliteDef;
        public BuffIndex buffIndex = BuffIndex.None;

        public bool isElite => eliteDef != null;
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public ItemTier tier = ItemTier.NoTier;
        public ItemTag[] tags = new ItemTag[0];
        public bool hidden;
        public ItemIndex itemIndex = ItemIndex.None;

        public bool ContainsTag(ItemTag tag)
        {
            return tag == ItemTag.Any || Array.IndexOf(tags, tag) >= 0;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public bool hidden;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor = Color.white;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public uint akId;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    /// <summary>A skin: renderer materials and objects switched on or off, applied to a model by the paths of its parts under rootObject.</summary>
    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];

        /// <summary>
        /// Only the renderer materials and the object activations are applied here. The game's
        /// SkinDef also layers its base skins first and swaps meshes, neither of which exists in
        /// this stub.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            if (model && rendererInfos.Length > 0)
            {
                var infos = new List<CharacterModel.RendererInfo>();
                foreach (CharacterModel.RendererInfo info in rendererInfos)
                {
                    CharacterModel.RendererInfo copy = info;
                    copy.renderer = Find<Renderer>(info.renderer, modelObject);
                    if (copy.renderer)
                    {
                        copy.renderer.sharedMaterial = info.defaultMaterial;
                        infos.Add(copy);
                    }
                }
                if (infos.Count > 0) model.baseRendererInfos = infos.ToArray();
            }
            foreach (GameObjectActivation activation in gameObjectActivations)
            {
                Transform part = Find<Transform>(activation.gameObject ? activation.gameObject.transform : null, modelObject);
                if (part) part.gameObject.SetActive(activation.shouldActivate);
            }
        }

        // The same part in the given model, found by its path under rootObject (or the part itself when it is already there).
        T Find<T>(Component part, GameObject modelObject) where T : Component
        {
            if (!part) return null;
            if (part.transform == modelObject.transform || part.transform.IsChildOf(modelObject.transform)) return part as T;
            Transform root = rootObject ? rootObject.transform : part.transform.root;
            var path = new List<string>();
            for (Transform t = part.transform; t && t != root; t = t.parent) path.Insert(0, t.name);
            Transform found = path.Count == 0 ? modelObject.transform : modelObject.transform.Find(string.Join("/", path));
            return found ? found.GetComponent<T>() : null;
        }
    }

    /// <summary>The skins a model can wear.</summary>
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        // The skin the master's loadout chose for this body, else the first.
        private void Start()
        {
            if (currentSkinIndex >= 0 || skins == null || skins.Length == 0) return;
            CharacterModel model = GetComponent<CharacterModel>();
            CharacterBody body = model ? model.body : null;
            CharacterMaster master = body ? body.master : null;
            ApplySkin(master ? (int)master.loadout.bodyLoadoutManager.GetSkinIndex(body.bodyIndex) : 0);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length) return;
            currentSkinIndex = skinIndex;
            if (skins[skinIndex]) skins[skinIndex].Apply(gameObject);
        }
    }

    /// <summary>The base game's own content that mods name directly (filled when the base assets are built).</summary>
    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility, AffixRed;
        }

        public static class Items
        {
            public static ItemDef ExtraLife, ExtraLifeConsumed, BeetleGland, RoboBallBuddy;
        }

        public static class Elites
        {
            public static EliteDef Fire;
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef ExtraLifeVoid, ExtraLifeVoidConsumed;
        }
    }
}
