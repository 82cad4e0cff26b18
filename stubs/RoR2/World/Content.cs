// Stand-in for the game (RoR2): content packs, their providers and the content manager that collects them at boot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ProgressArgs
    {
        public float progress;

        public void ReportProgress(float value)
        {
            progress = value;
        }
    }

    public class LoadStaticContentAsyncArgs : ProgressArgs { }

    public class GetContentPackAsyncArgs : ProgressArgs
    {
        public ContentPack output;
    }

    public class FinalizeAsyncArgs : ProgressArgs { }

    /// <summary>A list of assets of one kind.</summary>
    public class NamedAssetCollection<TAsset> : IEnumerable<TAsset>
    {
        readonly List<TAsset> assets = new List<TAsset>();

        public int Count => assets.Count;

        public void Add(params TAsset[] newAssets)
        {
            foreach (TAsset asset in newAssets) if (asset != null && !assets.Contains(asset)) assets.Add(asset);
        }

        public IEnumerator<TAsset> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }
}

namespace RoR2
{
    using RoR2.ContentManagement;

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        /// <summary>Adds every asset of the source to the destination.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.masterPrefabs.Add(src.masterPrefabs.ToArray());
            dest.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
            dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.skillFamilies.Add(src.skillFamilies.ToArray());
            dest.itemDefs.Add(src.itemDefs.ToArray());
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.unlockableDefs.Add(src.unlockableDefs.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
            dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray());
            dest.entityStateTypes.Add(src.entityStateTypes.ToArray());
        }
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        static readonly List<ContentPack> packs = new List<ContentPack>();

        static T[] All<T>(Func<ContentPack, NamedAssetCollection<T>> pick)
        {
            return packs.SelectMany(p => pick(p)).Distinct().ToArray();
        }

        /// <summary>Collects the providers (the game's own first), runs each through its three steps and fills the catalogs.</summary>
        internal static void LoadAll(IContentPackProvider baseProvider)
        {
            var providers = new List<IContentPackProvider> { baseProvider };
            collectContentPackProviders?.Invoke(p => { if (p != null && !providers.Contains(p)) providers.Add(p); });
            // Every provider step runs to its end inside this one call, where the game spreads the
            // loading over frames.
            foreach (IContentPackProvider provider in providers) Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs { output = new ContentPack { identifier = provider.identifier } };
                Run(provider.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            foreach (IContentPackProvider provider in providers) Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));

            BodyCatalog.Init(All(p => p.bodyPrefabs));
            MasterCatalog.Init(All(p => p.masterPrefabs));
            SurvivorCatalog.Init(All(p => p.survivorDefs));
            BuffCatalog.Init(All(p => p.buffDefs));
            ItemCatalog.Init(All(p => p.itemDefs));
            SkillCatalog.Init(All(p => p.skillDefs), All(p => p.skillFamilies));
            EntityStateCatalog.Init(All(p => p.entityStateTypes));
            NetworkSoundEventCatalog.Init(All(p => p.networkSoundEventDefs));
            EffectCatalog.SetEntries(All(p => p.effectDefs));
            RoR2.Projectile.ProjectileCatalog.SetProjectilePrefabs(All(p => p.projectilePrefabs));
        }

        // Runs a coroutine to its end, nested enumerators included.
        static void Run(IEnumerator routine)
        {
            if (routine == null) return;
            // Unlike a Unity coroutine, which waits on a yielded AsyncOperation or wait
            // instruction, this loop steps straight past any yielded value that is not an
            // IEnumerator. `yield return null` does not wait a frame either.
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner) Run(inner);
            }
        }
    }
}
