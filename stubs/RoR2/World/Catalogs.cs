// Stand-in for the game (RoR2): the catalogs that index the collected content (bodies, masters, survivors, buffs, items, skills, entity states, network sounds).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = new GameObject[0];

        // Sorted by name, as the game does; each prefab's body learns its index.
        internal static void Init(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs.Where(p => p).OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++)
            {
                CharacterBody body = bodyPrefabs[i].GetComponent<CharacterBody>();
                if (body) body.bodyIndex = (BodyIndex)i;
            }
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex)
        {
            int i = (int)bodyIndex;
            return i >= 0 && i < bodyPrefabs.Length ? bodyPrefabs[i] : null;
        }

        public static string GetBodyName(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab ? prefab.name : null;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = Array.FindIndex(bodyPrefabs, p => p.name == bodyName);
            return (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return GetBodyPrefab(FindBodyIndex(bodyName));
        }
    }

    public static class MasterCatalog
    {
        public struct MasterIndex
        {
            public static readonly MasterIndex none = new MasterIndex(-1);
            readonly int i;

            public MasterIndex(int i)
            {
                this.i = i;
            }

            public static explicit operator int(MasterIndex m) => m.i;
            public override bool Equals(object obj) => obj is MasterIndex m && m.i == i;
            public override int GetHashCode() => i;
        }

        static GameObject[] masterPrefabs = new GameObject[0];

        public static IEnumerable<CharacterMaster> allMasters => masterPrefabs.Select(m => m.GetComponent<CharacterMaster>());

        internal static void Init(GameObject[] prefabs)
        {
            masterPrefabs = prefabs.Where(p => p).OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
        }

        public static GameObject GetMasterPrefab(MasterIndex masterIndex)
        {
            int i = (int)masterIndex;
            return i >= 0 && i < masterPrefabs.Length ? masterPrefabs[i] : null;
        }

        /// <summary>The first AI master whose body prefab is the given body.</summary>
        public static MasterIndex FindAiMasterIndexForBody(BodyIndex bodyIndex)
        {
            GameObject body = BodyCatalog.GetBodyPrefab(bodyIndex);
            if (!body) return MasterIndex.none;
            return new MasterIndex(Array.FindIndex(masterPrefabs, p => p.GetComponent<CharacterAI.BaseAI>() && p.GetComponent<CharacterMaster>().bodyPrefab == body));
        }
    }

    public static class SurvivorCatalog
    {
        static SurvivorDef[] survivorDefs = new SurvivorDef[0];

        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;

        internal static void Init(SurvivorDef[] defs)
        {
            survivorDefs = defs.Where(d => d).OrderBy(d => d.cachedName ?? d.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < survivorDefs.Length; i++)
            {
                survivorDefs[i].survivorIndex = (SurvivorIndex)i;
                if (string.IsNullOrEmpty(survivorDefs[i].cachedName)) survivorDefs[i].cachedName = survivorDefs[i].name;
            }
        }

        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab)
        {
            return bodyPrefab ? survivorDefs.FirstOrDefault(d => d.bodyPrefab && d.bodyPrefab.name == bodyPrefab.name) : null;
        }

    }

    public static class BuffCatalog
    {
        static BuffDef[] buffDefs = new BuffDef[0];

        public static int buffCount => buffDefs.Length;

        internal static void Init(BuffDef[] defs)
        {
            buffDefs = defs.Where(d => d).OrderBy(d => d.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < buffDefs.Length ? buffDefs[i] : null;
        }

        public static BuffIndex FindBuffIndex(string buffName)
        {
            return (BuffIndex)Array.FindIndex(buffDefs, d => d.name == buffName);
        }
    }

    public static class ItemCatalog
    {
        static ItemDef[] itemDefs = new ItemDef[0];

        public static int itemCount => itemDefs.Length;

        internal static void Init(ItemDef[] defs)
        {
            itemDefs = defs.Where(d => d).OrderBy(d => d.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            int i = (int)itemIndex;
            return i >= 0 && i < itemDefs.Length ? itemDefs[i] : null;
        }

        public static ItemIndex FindItemIndex(string itemName)
        {
            return (ItemIndex)Array.FindIndex(itemDefs, d => d.name == itemName);
        }
    }

    public static class SkillCatalog
    {
        static SkillDef[] skillDefs = new SkillDef[0];
        static SkillFamily[] skillFamilies = new SkillFamily[0];

        internal static void Init(SkillDef[] defs, SkillFamily[] families)
        {
            skillDefs = defs.Where(d => d).ToArray();
            skillFamilies = families.Where(f => f).ToArray();
            for (int i = 0; i < skillDefs.Length; i++) skillDefs[i].skillIndex = i;
            for (int i = 0; i < skillFamilies.Length; i++) skillFamilies[i].catalogIndex = i;
        }
    }

    public static class EntityStateCatalog
    {
        static Type[] stateTypes = new Type[0];


        internal static void Init(Type[] types)
        {
            stateTypes = types.Where(t => t != null && typeof(EntityState).IsAssignableFrom(t)).ToArray();
        }

        public static int GetStateIndex(Type stateType) => Array.IndexOf(stateTypes, stateType);

        public static EntityState InstantiateState(Type stateType)
        {
            // Only the parameterless constructor runs here; the game's catalog also sets each new
            // state's configured instance fields, which this stub never does.
            return stateType != null && typeof(EntityState).IsAssignableFrom(stateType) && !stateType.IsAbstract
                ? (EntityState)Activator.CreateInstance(stateType)
                : null;
        }

        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType)
        {
            return InstantiateState(serializableStateType.stateType);
        }
    }

    public static class NetworkSoundEventCatalog
    {
        static NetworkSoundEventDef[] defs = new NetworkSoundEventDef[0];

        internal static void Init(NetworkSoundEventDef[] all)
        {
            defs = all.Where(d => d).OrderBy(d => d.eventName, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (NetworkSoundEventIndex)i;
                if (defs[i].akId == 0 && !string.IsNullOrEmpty(defs[i].eventName)) defs[i].akId = AkSoundEngine.GetIDFromString(defs[i].eventName);
            }
        }
    }
}
