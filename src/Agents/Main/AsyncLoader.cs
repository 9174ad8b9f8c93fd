/*
 * Coordinates one group of Addressables asset loads, FMOD bank loads and named dependencies, and
 * fires a callback once the group is committed and every item has finished. Static dictionaries
 * shared by all loaders map each asset reference or bank GUID to the ids of the loaders using it.
 * A second loader therefore reuses a load already in progress, and Release frees an asset or bank
 * only when the last id is removed. Callers add items, then call Commit, and each completion
 * re-runs the readiness check. All shared and per-instance state is guarded by one lock on the
 * asset dictionary.
 */
using Animation;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using CALRIVAN.Generics;

namespace Agents.Main
{
    public class AsyncLoader
    {
        /// <summary>
        /// Stored in the shared usage lists and removed again by Release, so it marks this loader's
        /// claim on each asset or bank.
        /// </summary>
        public string id;
        /// <summary>
        /// Per-reference list of loader ids holding the asset; the entry exists from the first load
        /// until the last holder releases.
        /// </summary>
        private static readonly Dictionary<AssetReference, List<String>> _globalAssetReferences = new();
        private readonly List<AssetReference> _references = new();

        /// <summary>
        /// Keyed by bank GUID rather than by reference object, so different AssetReference
        /// instances for the same bank share one load.
        /// </summary>
        private static readonly Dictionary<string, List<String>> _globalSoundReferences = new Dictionary<string, List<string>>();
        /// <summary>
        /// While a bank is loading, its GUID maps to a delegate that collects each waiting loader's
        /// completion; removing the entry marks the bank as loaded.
        /// </summary>
        private static readonly Dictionary<string, Action> _pendingSounds = new Dictionary<string, Action>();
        private readonly List<AssetReference> _sounds = new();

        /// <summary>
        /// Completion is judged by comparing the counts of _handles and _completed, not by matching
        /// individual handles.
        /// </summary>
        private readonly List<AsyncOperationHandle> _handles = new();
        private readonly List<AsyncOperationHandle> _completed = new();
        private readonly List<AssetReference> _completedSounds = new();

        public Callback callback;

        /// <summary>
        /// Set by Commit; until then no callback fires, even if everything added so far is done.
        /// </summary>
        private bool _finalized = false;

        public readonly List<string> dependencies = new();
        private readonly List<string> _loadedDependencies = new();

        public AsyncLoader(string id, Callback.CallbackEvent externalCallback){
            this.id = id;
            this.callback = new Callback(externalCallback);
        }

        public void AddReference<T>(AssetReference reference)
        {
            // References with an invalid runtime key are not tracked, so they never hold up
            // completion.
            if (!reference.RuntimeKeyIsValid())
            {
                return;
            }
            lock (_globalAssetReferences)
            {
                _references.Add(reference);
                if (_globalAssetReferences.ContainsKey(reference))
                {
                    _globalAssetReferences[reference].Add(id);
                    
                    _handles.Add(reference.OperationHandle);
                    Debug.Log("reference load " + reference.OperationHandle.DebugName);
                    // A finished handle is counted at once; OnHandleComplete re-enters the lock,
                    // which a C# lock allows on the same thread.
                    if (reference.OperationHandle.IsDone)
                    {
                        Debug.Log("reference already loaded - " + reference.OperationHandle.DebugName);
                        OnHandleComplete(reference.OperationHandle);
                    }
                    else
                    {
                        Debug.Log("reference load existing - " + reference.OperationHandle.DebugName);
                        reference.OperationHandle.Completed += OnHandleComplete;
                    }
                }
                else
                {

                    _globalAssetReferences[reference] = new List<string> { id };
                    // LoadAssetAsync sets the reference's OperationHandle, which the Completed
                    // subscription below relies on.
                    var handle = reference.LoadAssetAsync<T>();
                    _handles.Add(handle);
                    Debug.Log("reference load new - " + reference.OperationHandle.DebugName);
                    reference.OperationHandle.Completed += OnHandleComplete;
                }
            }
        }

        public void AddReferences<T>(IEnumerable<AssetReference> references)
        {
            foreach (var reference in references)
            {
                AddReference<T>(reference);
            }
        }

        public void AddSound(AssetReference reference)
        {
            lock (_globalAssetReferences)
            {
                _sounds.Add(reference);

                if (_globalSoundReferences.ContainsKey(reference.AssetGUID))
                {
                    _globalSoundReferences[reference.AssetGUID].Add(id);
                    // A pending entry means the bank is still loading, so this loader's completion
                    // is chained onto the delegate that the load callback will invoke.
                    if (_pendingSounds.ContainsKey(reference.AssetGUID))
                    {
                        _pendingSounds[reference.AssetGUID] += () => OnSoundLoaded(reference);
                    }
                    else
                    {
                        OnSoundLoaded(reference);
                    }
                }
                else
                {
                    _globalSoundReferences[reference.AssetGUID] = new List<string> { id };
                    _pendingSounds[reference.AssetGUID] = () => OnSoundLoaded(reference);
                    RuntimeManager.LoadBank(reference, true, () =>
                    {
                        lock (_globalAssetReferences)
                        {
                            // The entry is removed before the delegate runs, so loaders that
                            // arrive afterwards take the already-loaded path.
                            _pendingSounds.Remove(reference.AssetGUID, out var loaded);
                            loaded();
                        }
                    });
                }
            }
        }

        private void OnSoundLoaded(AssetReference reference)
        {
            lock (_globalAssetReferences)
            {
                _completedSounds.Add(reference);
                OnLoadingComplete();
            }
        }

        public void AddSounds(IEnumerable<AssetReference> references)
        {
            foreach (var reference in references)
            {
                AddSound(reference);
            }
        }

        private void OnHandleComplete(AsyncOperationHandle handle)
        {
            lock (_globalAssetReferences)
            {
                _completed.Add(handle);
                OnLoadingComplete();
            }
        }

        private void OnLoadingComplete()
        {
            Debug.Log($"loading - {id} - {_completed.Count}/{_handles.Count} - {_completedSounds.Count}/{_sounds.Count} - {_loadedDependencies.Count}/{dependencies.Count}");
            // Example: with 2 of 2 handles, 1 of 1 sounds and 0 of 0 dependencies, the callback
            // runs only if _finalized is true, and this check repeats after every later
            // completion.
            if (_finalized && _completed.Count == _handles.Count && _sounds.Count == _completedSounds.Count && dependencies.Count == _loadedDependencies.Count)
            {
                Debug.Log("loaded");
                callback.Invoke();
            }
        }

        /// <summary>
        /// Covers the case where every item finished before Commit, since those completions found
        /// _finalized still false.
        /// </summary>
        public void Commit()
        {
            lock (_globalAssetReferences)
            {
                _finalized = true;
                OnLoadingComplete();
            }
        }

        public void Release()
        {
            lock (_globalAssetReferences)
            {
                // Each entry drops one occurrence of this id; the asset is released only when no
                // id remains and the reference still holds a valid handle.
                foreach (var key in _references)
                {
                    _globalAssetReferences[key].Remove(id);
                    if (_globalAssetReferences[key].Count == 0)
                    {
                        _globalAssetReferences.Remove(key);
                        if (key.IsValid())
                        {
                            Debug.Log("releasing - " + key.OperationHandle.DebugName);
                            key.ReleaseAsset();
                        }
                    }
                    else
                    {
                        Debug.Log("keeping reference - " + key.OperationHandle.DebugName);
                    }
                }

                foreach (var key in _sounds)
                {
                    // Banks follow the same rule: FMOD unloads the bank once the last loader id
                    // for its GUID is gone.
                    _globalSoundReferences[key.AssetGUID].Remove(id);
                    if (_globalSoundReferences[key.AssetGUID].Count == 0)
                    {
                        RuntimeManager.UnloadBank(key);
                        _globalSoundReferences.Remove(key.AssetGUID);
                        Debug.Log("releasing - " + key.AssetGUID);
                    }
                }
            }
        }

        /// <summary>
        /// Dependencies are counted only by number; DependencyLoaded does not check that the
        /// reported id was added here.
        /// </summary>
        public void AddDependency(String dependencyId)
        {
            lock (_globalAssetReferences)
            {
                dependencies.Add(dependencyId);
            }
        }

        public void DependencyLoaded(String dependencyId)
        {
            lock (_globalAssetReferences)
            {
                _loadedDependencies.Add(dependencyId);
                // Readiness is checked only when the counts match, for example 2 dependencies
                // added and 2 reported.
                if(dependencies.Count == _loadedDependencies.Count)
                {
                    OnLoadingComplete();
                }
            }
        }
    }
}
