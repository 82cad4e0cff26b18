/*
 * Gathers everything the mod registers in static lists, each item added once with nulls skipped,
 * and passes it to the game through ContentPacks. Initialize hooks the game's collection of
 * providers; when the game loads static content the lists are copied into one ContentPack, which
 * GenerateContentPackAsync then copies to the game's output. Items added after that load stay out
 * of the pack. Buffs and network sound events are created here as well as listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace KabutoMod.Modules
{
    // Everything the mod registers, gathered here until ContentPacks hands it to the game.
    public static class Content
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => AddOnce(bodyPrefabs, bodyPrefab);

        public static void AddMasterPrefab(GameObject masterPrefab) => AddOnce(masterPrefabs, masterPrefab);

        public static void AddProjectilePrefab(GameObject projectilePrefab) => AddOnce(projectilePrefabs, projectilePrefab);

        public static void AddSurvivorDef(SurvivorDef survivorDef) => AddOnce(survivorDefs, survivorDef);

        public static void AddUnlockableDef(UnlockableDef unlockableDef) => AddOnce(unlockableDefs, unlockableDef);

        public static void AddSkillDef(SkillDef skillDef) => AddOnce(skillDefs, skillDef);

        public static void AddSkillFamily(SkillFamily skillFamily) => AddOnce(skillFamilies, skillFamily);

        public static void AddEntityState(Type entityState) => AddOnce(entityStates, entityState);

        public static void AddEffectDef(EffectDef effectDef) => AddOnce(effectDefs, effectDef);

        // A buff def named as given; a stacking buff shows its count on the buff bar.
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            // Session's print shows buffs by this name.
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            AddOnce(buffDefs, buffDef);
            return buffDef;
        }

        // A sound event the server can have every client play.
        public static NetworkSounds CreateAndAddNetworkSounds(string eventName)
        {
            NetworkSoundEventDef soundDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            soundDef.name = eventName;
            // The def's asset name and the event it posts are the same string.
            soundDef.eventName = eventName;
            AddOnce(networkSoundEventDefs, soundDef);
            // The wrapper only holds the def; callers reach the registered def through its def
            // field.
            return new NetworkSounds(soundDef);
        }

        static void AddOnce<T>(List<T> list, T item)
        {
            // Uses the list's Contains, so adding the same def twice keeps one entry, e.g. three
            // calls with one skill def leave one; null is dropped without notice.
            if (item != null && !list.Contains(item)) list.Add(item);
        }
    }

    // A registered network sound event, by its def.
    public class NetworkSounds
    {
        /// <summary>
        /// The registered def, the one also listed in Content.networkSoundEventDefs.
        /// </summary>
        public readonly NetworkSoundEventDef def;

        public NetworkSounds(NetworkSoundEventDef def)
        {
            this.def = def;
        }
    }

    // The mod's content pack, filled from Content when the game collects the packs.
    public class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// Built once in LoadStaticContentAsync and copied out afterwards.
        /// </summary>
        readonly ContentPack contentPack = new ContentPack();

        /// <summary>
        /// The plugin GUID names the pack.
        /// </summary>
        public string identifier => KabutoPlugin.GUID;

        public void Initialize()
        {
            // Must run before the game collects content pack providers, or the mod's content is
            // never loaded.
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // ToArray takes a snapshot of each list at this point, so anything added to Content
            // later never reaches the game.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            // All the work is done at once, so progress goes straight to 1.
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack built during loading into the game's output.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
