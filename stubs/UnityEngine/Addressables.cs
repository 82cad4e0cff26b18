// Stand-in for the Unity engine: Addressables (assets handed out by address, registered by the host stand-in).
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>An operation that is already complete: its result is there at once.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public bool IsDone => true;
        public AsyncOperationStatus Status => Result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public TObject WaitForCompletion() => Result;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Stand-in only: makes an asset loadable under that address (the game stand-in registers its base assets).</summary>
        public static void Register(string key, Object asset) => assets[key] = asset;

        static string Key(object key) => key is AssetReference reference ? reference.AssetGUID : key?.ToString() ?? "";

        /// <summary>What was registered under the key, if it is a TObject (else a null result).</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(assets.TryGetValue(Key(key), out Object asset) && asset && asset is TObject t ? t : default);
    }

    public class AssetReference
    {
        public AssetReference() { AssetGUID = ""; }
        public AssetReference(string guid) { AssetGUID = guid ?? ""; }
        public string AssetGUID { get; }
        public object RuntimeKey => AssetGUID;
        public bool RuntimeKeyIsValid() => AssetGUID.Length > 0;
        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(AssetGUID);
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
        public AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
