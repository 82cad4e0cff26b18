using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace KabutoMod.Modules
{
    // Asset bundles from the plugin's folder, the game's crosshairs and tracers, and effects.
    public static class Asset
    {
        // The plugin's folder: where KabutoMod.dll, its bundle and its sound banks are.
        internal static string folder => Path.GetDirectoryName(typeof(Asset).Assembly.Location);

        static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        // Loaded once per name; a missing file is logged and gives null.
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            if (bundles.TryGetValue(bundleName, out AssetBundle loaded) && loaded) return loaded;
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(folder, bundleName));
            if (!bundle)
            {
                Log.Error($"asset bundle {bundleName} not found in {folder}");
                return null;
            }
            bundles[bundleName] = bundle;
            return bundle;
        }

        // The game's crosshair of that name, e.g. "Standard".
        public static GameObject LoadCrosshair(string crosshairName)
        {
            return LoadGameAsset<GameObject>($"RoR2/Base/UI/{crosshairName}Crosshair.prefab");
        }

        // The bundle's prefab made an effect: an EffectComponent playing the sound, VFX
        // attributes and a timer that removes it. Registered with the game.
        public static GameObject LoadEffect(AssetBundle bundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = bundle ? bundle.LoadAsset<GameObject>(resourceName) : null;
            if (!effect)
            {
                Log.ErrorAssetBundle(resourceName, bundle ? bundle.name : "(none)");
                return null;
            }
            EffectComponent component = GetOrAdd<EffectComponent>(effect);
            component.parentToReferencedTransform = parentToTransform;
            component.soundName = soundName;
            return RegisterEffect(effect, defaultLifetime);
        }

        const float defaultLifetime = 12f;

        // Makes a prefab an effect that lasts lifetime seconds and registers it.
        public static GameObject RegisterEffect(GameObject prefab, float lifetime)
        {
            if (!prefab) return null;
            GetOrAdd<EffectComponent>(prefab);
            GetOrAdd<VFXAttributes>(prefab);
            GetOrAdd<DestroyOnTimer>(prefab).duration = lifetime;
            Content.AddEffectDef(new EffectDef(prefab));
            return prefab;
        }

        // A registered copy of one of the game's tracers, e.g. "TracerHuntressSnipe".
        public static GameObject CloneTracer(string originalTracerName, string newTracerName)
        {
            GameObject original = LoadGameAsset<GameObject>($"RoR2/Base/{TracerOwner(originalTracerName)}/{originalTracerName}.prefab");
            if (!original) return null;
            GameObject tracer = PrefabAPI.InstantiateClone(original, newTracerName, false);
            GetOrAdd<EffectComponent>(tracer);
            GetOrAdd<VFXAttributes>(tracer);
            Content.AddEffectDef(new EffectDef(tracer));
            return tracer;
        }

        // The game keeps each tracer beside its character: "TracerHuntressSnipe" is Huntress's.
        static string TracerOwner(string tracerName)
        {
            string rest = tracerName.StartsWith("Tracer") ? tracerName.Substring(6) : tracerName;
            int end = 1;
            while (end < rest.Length && !char.IsUpper(rest[end])) end++;
            return rest.Substring(0, end);
        }

        internal static T LoadGameAsset<T>(string key) where T : Object
        {
            T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            if (!asset) Log.Error($"the game has no {typeof(T).Name} at {key}");
            return asset;
        }

        internal static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }
    }
}
