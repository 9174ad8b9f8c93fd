/*
 * Top-level save state: it extends Progress with screen routing, the current intermission and its
 * loaded graph, an optional heist in progress, and a checkpoint snapshot. Progress has three
 * nested scopes, global, heist and run, and CurrentProgressScope picks the innermost active one
 * for loot and for node lookups. Loading an intermission unloads the previous graph's active load
 * nodes, builds the new graph, optionally takes a checkpoint, and loads every node recorded as
 * active. It then optionally activates the ProgressInit node and redirects to a screen. Graph
 * nodes match progress entries whose key is "NODE::" plus the node name and whose value is
 * "active".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Graph;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Nodes.Progress;
using Logic.Heist;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class SaveData : Progress
    {
        public readonly static int CurrentSaveDataVersion = 1;
        public int slot;
        public int version;
        public bool started;
        public bool finished;
        public DateTime CreatedAt;
        public DateTime SavedAt;
        /// <summary>
        /// When true, the next DoRedirection call makes no transition and clears the flag;
        /// StartProgress resets it.
        /// </summary>
        public bool redirection;
        public ScreenType mainScreenType;
        public string hubScreenId;
        public string worldMapScreenId;
        public string eventScreenId;
        public string customScreenId;
        public string currentIntermissionId;
        /// <summary>
        /// Both fields are left out of the save; InitIntermission rebuilds them from
        /// currentIntermissionId. The TriggerOn methods read the graph, so an intermission must be
        /// initialized before they run.
        /// </summary>
        [NonSerialized] public IntermissionDefinition currentIntermissionDefinition;
        [NonSerialized] public GraphData currentIntermissionGraph;
        public bool activeHeist;
        [SerializeReference] public HeistProgress heistProgress;
        /// <summary>
        /// Snapshot written by StoreNewCheckpointData and read back by ResetToCheckpoint; it stays
        /// null until an intermission is initialized with storeCheckpoint set.
        /// </summary>
        [SerializeReference] private SaveData _checkpoint;

        /// <summary>
        /// heistProgress starts as an empty object rather than null, so it can be read while
        /// activeHeist is false.
        /// </summary>
        public SaveData()
        {
            started = false;
            activeHeist = false;
            heistProgress = new HeistProgress();
            version = CurrentSaveDataVersion;
            redirection = false;
            hubScreenId = null;
            worldMapScreenId = null;
            eventScreenId = null;
        }

        /// <summary>
        /// Returns true if any selected scope that is currently active holds the tag. The heist
        /// scope counts only while activeHeist is set, and the run scope only while a run is also
        /// active. For example, lookInHeist with no heist running ignores the heist scope.
        /// </summary>
        public bool HasTag(string tag, bool lookInGlobal, bool lookInHeist, bool lookInCurrentRun)
        {
            var result = false;
            if (lookInGlobal)
            {
                if (ContainsTag(tag))
                {
                    result = true;
                }
            }
            if (lookInHeist && activeHeist)
            {
                if (heistProgress.ContainsTag(tag))
                {
                    result = true;
                }
            }
            if (lookInCurrentRun && activeHeist && heistProgress.activeRun)
            {
                if (heistProgress.runProgress.ContainsTag(tag))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Each enabled scope removes the tags it contains, and the method succeeds when none
        /// remain, so tags may be spread across scopes. With needles {a, b}, a held globally and b
        /// in the run, the result is true. An empty array returns true.
        /// </summary>
        public bool HasAllTags(string[] needleTags, bool lookInGlobal, bool lookInHeist, bool lookInRun)
        {
            var checkTags = needleTags.ToList();
            if (lookInGlobal)
            {
                checkTags = checkTags.Where(tag => !ContainsTag(tag)).ToList();
            }
            if (lookInHeist && activeHeist )
            {
                checkTags = checkTags.Where(tag => !heistProgress.ContainsTag(tag)).ToList();
            }
            if (lookInRun && activeHeist && heistProgress.activeRun)
            {
                checkTags = checkTags.Where(tag => !heistProgress.runProgress.ContainsTag(tag)).ToList();
            }
            return checkTags.Count == 0;
        }

        /// <summary>
        /// The item is stored in the innermost active scope before Process runs, so loot gained
        /// during a run goes to run progress and loot gained in a heist outside a run goes to heist
        /// progress.
        /// </summary>
        public void ApplyLootItem(Agents.Main.MainControl mainControl, LootItem lootItem)
        {
            CurrentProgressScope().AddLootItem(lootItem);
            lootItem.Process(mainControl, this);
        }

        /// <summary>
        /// Any existing heist progress is replaced. The new object is merged with this save before
        /// Init, so Init runs on the merged data.
        /// </summary>
        public void InitHeist(HeistDefinition heistDefinition, Agents.Main.MainControl mainControl)
        {
            activeHeist = true;
            heistProgress = new HeistProgress();
            heistProgress.Merge(this);
            heistProgress.Init(this, heistDefinition, mainControl);
        }

        /// <summary>
        /// Needs heistProgress to be set up; the run starts on the heist before the team is
        /// prepared from the given node.
        /// </summary>
        public void InitRun(Logic.Graph.Node dataNode, HeistTeamState activeTeam, bool alertness=true)
        {
            heistProgress.InitRun(alertness);
            activeTeam.InitRun(dataNode);
        }

        public void CommitRun(Agents.Main.MainControl mainControl, bool alertness)
        {
            heistProgress.CommitRun(alertness);
        }

        /// <summary>
        /// Notifies the active IHeistEnd nodes with the current heist ID; activeHeist and
        /// heistProgress are left as they are here.
        /// </summary>
        public void CommitHeist(Agents.Main.MainControl mainControl)
        {
            TriggerOnCommitHeist(mainControl, heistProgress.heistId);
        }

        /// <summary>
        /// Run progress when a heist has an active run, heist progress when a heist is active
        /// without a run, otherwise this save.
        /// </summary>
        public Progress CurrentProgressScope()
        {
            return activeHeist ?
                heistProgress.activeRun ?
                    heistProgress.runProgress as Progress :
                    heistProgress as Progress :
                this;
        }

        /// <summary>
        /// An empty progressStates marks a fresh save, which starts at initialIntermissionId and
        /// activates its init node. An existing save reloads its stored intermission without
        /// activation. A checkpoint is stored in both cases.
        /// </summary>
        public void StartProgress(Agents.Main.MainControl mainControl, string initialIntermissionId, IntermissionRegistry registry)
        {
            redirection = false;
            var isFreshSave = progressStates.Count == 0;
            if (isFreshSave)
            {
                currentIntermissionId = initialIntermissionId;
            }
            InitIntermission(mainControl, currentIntermissionId, isFreshSave, true, null);
        }

        /// <summary>
        /// The current run is rolled back before the active load nodes are unloaded; this needs
        /// currentIntermissionGraph to be loaded.
        /// </summary>
        public void ExitToMenu(Agents.Main.MainControl mainControl)
        {
            if (activeHeist)
            {
                heistProgress.RollbackRun();
            }
            TriggerOnUnload(mainControl);
        }

        /// <summary>
        /// Starts loading every ILoadNode whose key is active in the current scope and invokes
        /// onLoaded once, after all of them have reported back. If nothing is active, onLoaded runs
        /// at once.
        /// </summary>
        private void TriggerOnLoad(Agents.Main.MainControl mainControl, Animation.Callback onLoaded)
        {
            var nodes = currentIntermissionGraph.Nodes.OfType<ILoadNode>().ToList();
            var loadNodeStates = CurrentProgressScope().progressStates
                .Where(state => state.Value == "active" && state.Key.StartsWith("NODE::")).ToList();

            // These are shared by every completion callback, and the lock below serializes the
            // callbacks that touch them.
            var loadedNodes = new HashSet<ILoadNode>();
            var nodesToLoad = new HashSet<ILoadNode>();
            var loadingFinished = false;
            foreach (var progressState in loadNodeStates)
            {
                // Active entries with no matching node in this graph are skipped.
                var nodeToLoad = nodes.Find(node => ("NODE::"+node.Name()) == progressState.Key);
                if (nodeToLoad != null)
                {
                    nodesToLoad.Add(nodeToLoad);
                }
            }

            if (nodesToLoad.Count == 0)
            {
                onLoaded?.Invoke();
                return;
            }

            foreach (var nodeToLoad in nodesToLoad)
            {
                nodeToLoad.OnLoadNode(mainControl, this, (node) =>
                {
                    lock (loadedNodes)
                    {
                        // A node that reports completion twice throws instead of being counted
                        // again.
                        if (loadedNodes.Contains(node))
                        {
                            throw new Exception("Node already loaded!");
                        }

                        loadedNodes.Add(node);
                        // Example with nodes A and B: A's callback leaves {A}, and B's callback
                        // makes the sets equal and fires onLoaded. loadingFinished keeps onLoaded
                        // to a single call.
                        if (loadedNodes.SetEquals(nodesToLoad) && !loadingFinished)
                        {
                            loadingFinished = true;
                            onLoaded?.Invoke();
                        }
                    }
                });
            }
        }
        
        /// <summary>
        /// Uses the same active-node lookup as loading, but unloading is fire-and-forget with no
        /// completion callback.
        /// </summary>
        private void TriggerOnUnload(Agents.Main.MainControl mainControl)
        {
            var nodes = currentIntermissionGraph.Nodes.OfType<ILoadNode>().ToList();
            var loadNodeStates = CurrentProgressScope().progressStates
                .Where(state => state.Value == "active" && state.Key.StartsWith("NODE::")).ToList();
            foreach (var progressState in loadNodeStates)
            {
                var node = nodes.Find(node => ("NODE::"+node.Name()) == progressState.Key);
                node?.OnUnloadNode(mainControl, this);
            }
        }
        
        /// <summary>
        /// Uses the same active-node lookup over IEventEnd nodes, passing them the finished event
        /// ID.
        /// </summary>
        public void TriggerOnEventEnd(Agents.Main.MainControl mainControl, string eventId)
        {
            var nodes = currentIntermissionGraph.Nodes.OfType<IEventEnd>().ToList();
            var loadNodeStates = CurrentProgressScope().progressStates
                .Where(state => state.Value == "active" && state.Key.StartsWith("NODE::")).ToList();
            foreach (var progressState in loadNodeStates)
            {
                var node = nodes.Find(node => ("NODE::"+node.Name()) == progressState.Key);
                node?.OnEventEnd(mainControl,this,eventId);
            }
        }
        
        private void TriggerOnCommitHeist(Agents.Main.MainControl mainControl, string heistId)
        {
            var nodes = currentIntermissionGraph.Nodes.OfType<IHeistEnd>().ToList();
            var loadNodeStates = CurrentProgressScope().progressStates
                .Where(state => state.Value == "active" && state.Key.StartsWith("NODE::")).ToList();
            foreach (var progressState in loadNodeStates)
            {
                var node = nodes.Find(node => ("NODE::"+node.Name()) == progressState.Key);
                node?.OnHeistEnd(mainControl, this, heistId);
            }
        }
        
        /// <summary>
        /// The callback and redirection run only after every active load node finishes. When
        /// activate is set, the first ProgressInit node runs before them and the game is saved
        /// last. Without activate, nothing is saved here.
        /// </summary>
        public void InitIntermission(Agents.Main.MainControl mainControl, string intermissionId, bool activate, bool storeCheckpoint, Animation.Callback callback)
        {
            // The old graph is unloaded only when a previous intermission exists and the ID
            // changes; reinitializing the same ID skips unloading.
            if (currentIntermissionDefinition != null && currentIntermissionId != intermissionId)
            {
                TriggerOnUnload(mainControl);
            }
            currentIntermissionId = intermissionId;
            currentIntermissionDefinition = mainControl.intermissionRegistry.ById(currentIntermissionId);
            currentIntermissionGraph = GraphData.Load(currentIntermissionDefinition.intermissionGraph, mainControl);
            if (storeCheckpoint)
            {
                // The snapshot is taken after the graph is built but before any load node runs.
                StoreNewCheckpointData();
            }
            TriggerOnLoad(mainControl, new Animation.Callback(() =>
            {
                if (activate)
                {
                    // First() throws if the graph has no ProgressInit node, so any intermission
                    // that is activated needs one.
                    var initNode = currentIntermissionGraph.Nodes.OfType<ProgressInit>().First();
                    initNode.Activate(
                        mainControl,
                        this,
                        (node) =>
                        {
                            callback?.Invoke();
                            DoRedirection(mainControl);
                            mainControl.SaveProgress();
                        });
                } else
                {
                    callback?.Invoke();
                    DoRedirection(mainControl);
                }
            }));
        }

        /// <summary>
        /// Base progress is copied through Merge into a new SaveData. progressStates is then
        /// rebuilt as a separate dictionary, so later changes to this save do not show up in the
        /// snapshot. The screen IDs and the market and character state IDs are copied as well.
        /// </summary>
        private void StoreNewCheckpointData()
        {
            var checkpointData = new SaveData();
            checkpointData.Merge(this);
            checkpointData.progressStates = new GenericDictionary<string, string>();
            foreach (var kvp in progressStates)
            {
                checkpointData.progressStates.Add(kvp);
            }
            checkpointData.mainScreenType = mainScreenType;
            checkpointData.hubScreenId = hubScreenId;
            checkpointData.worldMapScreenId = worldMapScreenId;
            checkpointData.eventScreenId = eventScreenId;
            checkpointData.currentMarketStateId = currentMarketStateId;
            checkpointData.currentCharacterStateId = currentCharacterStateId;
            _checkpoint = checkpointData;
        }

        /// <summary>
        /// Reverses the snapshot step, giving this save its own copy of the checkpoint's
        /// progressStates so the checkpoint can serve later resets. This fails when no checkpoint
        /// exists; HasCheckpoint reports that.
        /// </summary>
        private void RestoreFromCheckpointData()
        {
            Merge(_checkpoint);
            progressStates = new GenericDictionary<string, string>();
            foreach (var kvp in _checkpoint.progressStates)
            {
                progressStates.Add(kvp);
            }
            mainScreenType = _checkpoint.mainScreenType;
            hubScreenId = _checkpoint.hubScreenId;
            worldMapScreenId = _checkpoint.worldMapScreenId;
            eventScreenId = _checkpoint.eventScreenId;
            currentMarketStateId = _checkpoint.currentMarketStateId;
            currentCharacterStateId = _checkpoint.currentCharacterStateId;
        }

        /// <summary>
        /// A pending redirection flag uses up this call. Otherwise Hub and WorldMap map to their
        /// triggers, and any other screen type falls back to the hub.
        /// </summary>
        public void DoRedirection(Agents.Main.MainControl mainControl)
        {
            if (redirection)
            {
                redirection = false;
                return;
            }
            switch (mainScreenType)
            {
                case ScreenType.Hub:
                    mainControl.Transition(Agents.Main.MainControl.Trigger.GoToHub);
                    break;
                case ScreenType.WorldMap:
                    mainControl.Transition(Agents.Main.MainControl.Trigger.GoToWorldMap);
                    break;
                default:
                    Debug.Log("No redirection set - redirecting to HUB");
                    mainControl.Transition(Agents.Main.MainControl.Trigger.GoToHub);
                    break;
            }
        }

        /// <summary>
        /// Reloads with activation but without a new checkpoint, so the same snapshot remains for
        /// later resets.
        /// </summary>
        public void ResetToCheckpoint(Agents.Main.MainControl mainControl)
        {
            RestoreFromCheckpointData();
            InitIntermission(mainControl, currentIntermissionId,true,false, null);
        }

        public bool HasCheckpoint()
        {
            return _checkpoint != null;
        }

        public void FinishGame()
        {
            finished = true;
        }
        
        public void SetCurrentCharacterState(string stateId)
        {
            currentCharacterStateId = stateId;
        }
    }
}
