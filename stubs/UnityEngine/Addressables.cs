// Stand-in for the Unity engine: Addressables (assets handed out by address, registered by the host stand-in).
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>An operation that is already complete: its result is there at once.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Stand-in only: makes an asset loadable under that address (the game stand-in registers its base assets).</summary>
        public static void Register(string key, Object asset) => assets[key] = asset;

        /// <summary>What was registered under the key, if it is a TObject (else a null result).</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(assets.TryGetValue(key?.ToString() ?? "", out Object asset) && asset && asset is TObject t ? t : default);
    }

    public class AssetReference
    {
        public AssetReference(string guid) { AssetGUID = guid ?? ""; }
        public string AssetGUID { get; }
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}
