// Stand-in for UnityEngine.AddressableAssets: a key names a prefab in Addressables.Prefabs (filled by the host), a ScriptableObject in DataPath/key.json or a TextAsset in DataPath/key(.txt/.xml); loads end at once, loaded assets are shared and counted until released.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown., Key={key}, Type={type}")
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
    }

    public static class Addressables
    {
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "data");
        private static readonly Dictionary<(string, Type), (Object asset, int count)> Loaded = new Dictionary<(string, Type), (Object, int)>();

        /// <summary>
        /// Resolves keys through Prefabs and files under DataPath, not through a content catalog,
        /// and finishes before returning, whereas Addressables loads asynchronously.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var op = new Operation { key = key?.ToString(), type = typeof(TObject) };
            try
            {
                if (!Loaded.TryGetValue((op.key, op.type), out var loaded) || !loaded.asset) loaded = (Load(op.key, op.type), 0);
                Loaded[(op.key, op.type)] = (loaded.asset, loaded.count + 1);
                op.result = loaded.asset;
                op.status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                op.exception = e;
                op.status = AsyncOperationStatus.Failed;
                Debug.LogError(e);
            }
            return new AsyncOperationHandle<TObject>(op);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid()) return;
            var op = handle.op;
            op.released = true;
            if (op.status != AsyncOperationStatus.Succeeded || !Loaded.TryGetValue((op.key, op.type), out var loaded)) return;
            // When the count reaches zero the asset is only forgotten; unlike Addressables,
            // nothing is unloaded.
            if (loaded.count > 1) Loaded[(op.key, op.type)] = (loaded.asset, loaded.count - 1);
            else Loaded.Remove((op.key, op.type));
        }

        internal static void Reset()
        {
            Prefabs.Clear();
            Loaded.Clear();
        }

        internal static Object LoadReferenced(string key, Type type)
        {
            // Every Sprite request yields a new, empty Sprite named after the key; no image is
            // read.
            if (type == typeof(Sprite)) return new Sprite { name = key };
            if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)LoadReferenced(key, typeof(GameObject))).GetComponent(type);
            if (!Loaded.TryGetValue((key, type), out var loaded) || !loaded.asset) Loaded[(key, type)] = loaded = (Load(key, type), 1);
            return loaded.asset;
        }

        private static Object Load(string key, Type type)
        {
            if (key != null && type == typeof(GameObject) && Prefabs.TryGetValue(key, out var prefab) && prefab != null) return prefab;
            var path = Path.Combine(DataPath, key ?? "");
            if (key != null && typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(path + ".json"))
            {
                var asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(path + ".json"), asset);
                asset.name = key;
                return asset;
            }
            if (key != null && type == typeof(TextAsset))
                foreach (var file in new[] { path, path + ".txt", path + ".xml" })
                    if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = key };
            throw new InvalidKeyException(key, type);
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";
        [NonSerialized] private AsyncOperationHandle _handle;

        public AssetReference() { }

        public AssetReference(string guid) => m_AssetGUID = guid;

        public virtual object RuntimeKey => m_AssetGUID;
        public virtual string AssetGUID => m_AssetGUID;
        public AsyncOperationHandle OperationHandle => _handle;
        public virtual Object Asset => _handle.IsValid() ? _handle.Result as Object : null;

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public bool IsValid() => _handle.IsValid();

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (_handle.IsValid())
            {
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
                return default;
            }
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            _handle = handle;
            return handle;
        }

        public virtual void ReleaseAsset()
        {
            if (!_handle.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.Release(_handle);
            _handle = default;
        }

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT() { }

        public AssetReferenceT(string guid) : base(guid) { }
    }
}
