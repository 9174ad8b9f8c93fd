// Stand-in for FMODUnity: RuntimeManager (events, VCAs and banks kept in memory, updated once a frame by its own object as in FMOD), StudioEventEmitter and EventReference; nothing is heard.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;
    }

    public class RuntimeManager : MonoBehaviour
    {
        private static RuntimeManager _instance;
        private static readonly HashSet<string> Banks = new HashSet<string>();

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();

        internal static void Ensure()
        {
            if (_instance == null) _instance = new GameObject("FMOD.UnityIntegration.RuntimeManager").AddComponent<RuntimeManager>();
        }

        private void Update() => EventState.Update();

        public static EventInstance CreateInstance(string path) => EventInstance.Create(path);

        /// <summary>
        /// Position is ignored; FMODUnity's PlayOneShot sets the instance's 3D attributes from it.
        /// </summary>
        public static void PlayOneShot(string path, Vector3 position = default)
        {
            var instance = CreateInstance(path);
            instance.start();
            instance.release();
        }

        public static VCA GetVCA(string path) => new VCA { path = path };

        /// <summary>
        /// The callback runs at once, whereas FMODUnity loads the addressable bank asynchronously
        /// and calls it when done.
        /// </summary>
        public static void LoadBank(AssetReference assetReference, bool loadSamples = false, Action completionCallback = null)
        {
            Banks.Add(assetReference.AssetGUID);
            completionCallback?.Invoke();
        }

        public static void UnloadBank(AssetReference assetReference) => Banks.Remove(assetReference.AssetGUID);

    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        [NonSerialized] private EventInstance _instance;

        public void Play()
        {
            Stop();
            _instance = RuntimeManager.CreateInstance(EventReference.Path);
            _instance.start();
            _instance.release();
        }

        public void Stop() => _instance.stop(STOP_MODE.ALLOWFADEOUT);
    }
}
