/*
 * Keeps the saved state of one heist and moves it through runs, checkpoints and rewards. Init
 * builds a HeistProgress from save data and a heist definition, and StartInitialRun activates the
 * team of the primary HeistInit node. Each run works on a RunProgress copy that CommitRun merges
 * back and RollbackRun leaves unmerged. StoreCheckpoint and ResetToCheckpoint keep a deep-copied
 * HeistProgress to return to. HeistTeamState tracks one team's committed position and, during a
 * run, the queue of graph connections it walks; serialization leaves that run data out. Loot turns
 * a serialized reward into a LootItem whose Process changes the current progress scope of
 * SaveData, and PlayerDeckData holds a deck's card records with upgrade and downgrade moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using Logic.Graph;
using Logic.Graph.Nodes.Map;
using UnityEngine;
using Random = System.Random;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistProgress : Progress
    {
        public static readonly int MaxAlertness = 10;
        
        public String heistId;
        
        /// <summary>
        /// Per-node state keyed by string; both checkpoint methods copy it entry by entry through
        /// Clone, so a stored checkpoint shares no node state with the live one.
        /// </summary>
        public GenericDictionary<string, HeistNodeState> states;
        /// <summary>
        /// GetTeamState and GetActiveTeam return the first match, and SetActiveTeam leaves at most
        /// one entry with isActive set.
        /// </summary>
        public List<HeistTeamState> teamStates;
        
        /// <summary>
        /// Holds the teamDefinition name of the team last activated; SetActiveTeam(null) leaves it
        /// unchanged, so it survives the end of a run.
        /// </summary>
        public string lastActiveTeam;

        /// <summary>
        /// Set by CommitRun and otherwise changed only when a checkpoint is restored.
        /// </summary>
        public bool initRunFinished;

        /// <summary>
        /// True from InitRun until CommitRun, RollbackRun or ResetToCheckpoint.
        /// </summary>
        public bool activeRun;

        /// <summary>
        /// Scratch copy for the current run: InitRun and ResetToCheckpoint replace it with a fresh
        /// one, and only CommitRun merges its changes back into this object.
        /// </summary>
        [SerializeReference]
        public RunProgress runProgress;
        
        /// <summary>
        /// Starts as the single stage "Init"; the checkpoint methods copy it into a new list so
        /// later edits do not reach the stored copy.
        /// </summary>
        public List<string> currentStages;

        /// <summary>
        /// Not serialized, so it is null after a save is loaded until LoadGraph runs;
        /// StartInitialRun reloads it in that case, but the NodeById and NodeByName lookups
        /// dereference it unchecked.
        /// </summary>
        [NonSerialized]
        public Logic.Graph.GraphData heistGraph;

        /// <summary>
        /// Null until StoreCheckpoint runs; HasCheckpoint and ResetToCheckpoint test for that.
        /// </summary>
        [SerializeReference]
        [SerializeField]
        public HeistProgress checkpoint;

        /// <summary>
        /// StartInitialRun clears this flag together with lastMapPosition.
        /// </summary>
        public bool lastMapPositionSet;

        public Position2 lastMapPosition;

        #region Setup

        /// <summary>
        /// Starts in the state StartInitialRun works from: stage "Init", no active run, zone 1 and
        /// empty node and team states.
        /// </summary>
        public HeistProgress()
        {
            this.states = new GenericDictionary<string, HeistNodeState>();
            this.teamStates = new List<HeistTeamState>();
            this.runProgress = new RunProgress();
            this.currentStages = new List<string> {"Init"};
            this.activeRun = false;
            this.zone = 1;
        }
        
        /// <summary>
        /// Merge runs first, so the clears and resets that follow override whatever it copied into
        /// teamStates' siblings such as mapEvents, zone and activeRun. teamStates is left empty,
        /// yet StartInitialRun needs an entry for the primary init node's team. Every character
        /// ends at full HP.
        /// </summary>
        public void Init(SaveData saveData, Logic.Heist.HeistDefinition newHeist, Agents.Main.MainControl mainControl)
        {
            Merge(saveData);

            teamStates.Clear();
            mapEvents.Clear();

            activeRun = false;
            zone = 1;
            heistId = newHeist.heistId;
            LoadGraph(newHeist, mainControl);

            foreach (var characterState in characterStates)
            {
                characterState.Value.SetHP(characterState.Value.MaxHP);
            }
        }

        /// <summary>
        /// The new RunProgress is seeded from this object by Merge, so everything a run changes
        /// lives on the copy until CommitRun merges it back. The alertness flag is the run's half
        /// of the check CommitRun makes before raising alertness.
        /// </summary>
        public void InitRun(bool alertness = true)
        {
            runProgress = new RunProgress();
            runProgress.Merge(this);
            runProgress.alertness = alertness;
            activeRun = true;
        }

        /// <summary>
        /// Needed whenever heistGraph is null, since the graph is not part of the serialized state.
        /// </summary>
        public void LoadGraph(Logic.Heist.HeistDefinition newHeist, Agents.Main.MainControl mainControl)
        {
            heistGraph = GraphData.Load(newHeist.heistGraph, mainControl);
        }

        #endregion

        /// <summary>
        /// Returns null when no team state has that team type.
        /// </summary>
        public HeistTeamState GetTeamState(Logic.Heist.HeistTeam team)
        {
            return teamStates.FirstOrDefault(heistTeamState => heistTeamState.teamType == team);
        }
        
        /// <summary>
        /// Returns null when no team is active, as after CommitRun.
        /// </summary>
        public HeistTeamState GetActiveTeam()
        {
            return teamStates.FirstOrDefault(heistTeamState => heistTeamState.isActive);
        }

        /// <summary>
        /// Matches by reference, so passing null, or a state not in teamStates, leaves every team
        /// inactive and lastActiveTeam untouched.
        /// </summary>
        public void SetActiveTeam(HeistTeamState activeTeam)
        {
            foreach (var heistTeamState in teamStates)
            {
                heistTeamState.isActive = activeTeam == heistTeamState;
                if (heistTeamState.isActive)
                {
                    // teamDefinition is not serialized, so it must be reattached, as
                    // StartInitialRun does, before a team is activated here.
                    lastActiveTeam = heistTeamState.teamDefinition.name;
                }
            }
        }

        #region Run Control

        /// <summary>
        /// Restores what serialization dropped (graph, team definitions), activates the team of the
        /// primary HeistInit node, resets the remembered map position, then starts the run through
        /// currentProgress and enters its active node.
        /// </summary>
        public void StartInitialRun(Agents.Main.MainControl mainControl)
        {
            if (heistGraph == null)
            {
                LoadGraph(mainControl.heistRegistry.ById(heistId), mainControl);
            }
            // teamDefinition is not serialized, so every team state gets its definition again from
            // the registry entry for this heist, looked up by team type.
            teamStates.ForEach(team => team.teamDefinition = mainControl.heistRegistry.ById(heistId).teams[team.teamType]);

            // First throws InvalidOperationException when the graph has no primary HeistInit node;
            // with several, the first one found is used.
            HeistInit mainInitNode = heistGraph.Nodes.OfType<HeistInit>().First(initNode => initNode.primary);
            // Throws when no team state has the init node's team type, for example when teamStates
            // is still empty after Init.
            HeistTeamState mainTeamState = teamStates.First(team => team.teamType == mainInitNode.team);

            SetActiveTeam(mainTeamState);
            lastMapPositionSet = false;
            lastMapPosition = Vector2.zero;
            
            mainControl.currentProgress.InitRun(mainInitNode, mainTeamState, false);
            mainControl.EnterActiveNode();
        }

        /// <summary>
        /// Raises alertness by 1 only when both the run (InitRun's flag) and the caller allow it.
        /// For example, InitRun(true) then CommitRun(true) adds 1, and either flag false adds
        /// nothing. The increase is made on runProgress before Merge so it is carried back with the
        /// rest of the run. Throws NullReferenceException if no team is active.
        /// </summary>
        public void CommitRun(bool alertness)
        {
            initRunFinished = true;
            activeRun = false;

            if (runProgress.alertness && alertness)
            {
                runProgress.IncreaseAlertness(1);
            }

            // Logs the full state before and after the merge so the effect of a run can be
            // compared in the console.
            Debug.Log("Heist Progress commit run - state before");
            Debug.Log(DebugString());
            Merge(runProgress);
            Debug.Log("Heist Progress change - state after");
            Debug.Log(DebugString());

            GetActiveTeam().CommitRun();
            // Ends the run with no active team; lastActiveTeam still names the one that just
            // committed.
            SetActiveTeam(null);
        }

        /// <summary>
        /// Nothing from runProgress is merged, so the run's changes are discarded; the next InitRun
        /// replaces runProgress. The active team stays active and only its run data is cleared, and
        /// a missing active team is skipped.
        /// </summary>
        public void RollbackRun()
        {
            activeRun = false;
            var teamState = GetActiveTeam();
            teamState?.ResetAfterFail();
        }

        #endregion
        
        #region Graph Handling
        
        public GraphData GetGraphData()
        {
            return heistGraph;
        }

        /// <summary>
        /// Returns null when no node has the id; needs heistGraph to be loaded.
        /// </summary>
        public Node NodeById(string id)
        {
            return heistGraph.Nodes.FirstOrDefault(node => node.id == id);
        }
        
        /// <summary>
        /// Filters by type before matching, so a node with the right id but another type gives
        /// null.
        /// </summary>
        public T NodeById<T>(string id) where T : Node
        {
            return heistGraph.Nodes.OfType<T>().FirstOrDefault(node => node.id == id);
        }

        public Node NodeByName(string name)
        {
            return heistGraph.Nodes.FirstOrDefault(node => node.name == name);
        }
        
        public T NodeByName<T>(string name) where T : Node
        {
            return heistGraph.Nodes.OfType<T>().FirstOrDefault(node => node.name == name);
        }

        #endregion

        #region Checkpoint

        /// <summary>
        /// Merge copies the Progress-level data into the new object, then node and team states are
        /// cloned one by one so later changes to this object cannot reach the checkpoint.
        /// HeistTeamState.Clone starts empty path and run lists, so checkpoint teams carry no run
        /// in progress. The new object keeps its own fresh runProgress, and heistGraph is not
        /// copied.
        /// </summary>
        public void StoreCheckpoint()
        {
            checkpoint = new HeistProgress();
            checkpoint.Merge(this);
            checkpoint.states = new GenericDictionary<string, HeistNodeState>();
            foreach (var state in states)
            {
                checkpoint.states.Add(state.Key, (HeistNodeState) state.Value.Clone());
            }
            checkpoint.teamStates = new List<HeistTeamState>();
            foreach (var teamState in teamStates)
            {
                checkpoint.teamStates.Add((HeistTeamState) teamState.Clone());
            }

            checkpoint.lastActiveTeam = lastActiveTeam;
            checkpoint.initRunFinished = initRunFinished;
            checkpoint.currentStages = new List<string>(currentStages);
        }

        /// <summary>
        /// Without a checkpoint the whole heist is reset through mainControl instead. States are
        /// cloned again from the checkpoint rather than taken over, so the same checkpoint can be
        /// restored any number of times. Any run in progress is dropped, and the heist scene is
        /// loaded again through ScreenChange.
        /// </summary>
        public void ResetToCheckpoint(Agents.Main.MainControl mainControl)
        {
            if (checkpoint == null)
            {
                mainControl.ResetHeist();
                return;
            }
            
            Merge(checkpoint);
            states = new GenericDictionary<string, HeistNodeState>();
            foreach (var state in checkpoint.states)
            {
                states.Add(state.Key, (HeistNodeState) state.Value.Clone());
            }
            teamStates = new List<HeistTeamState>();
            foreach (var teamState in checkpoint.teamStates)
            {
                teamStates.Add((HeistTeamState) teamState.Clone());
            }

            lastActiveTeam = checkpoint.lastActiveTeam;
            initRunFinished = checkpoint.initRunFinished;
            currentStages = new List<string>(checkpoint.currentStages);
            activeRun = false;
            runProgress = new RunProgress();

            mainControl.ScreenChange(mainControl.GetCurrentHeistDefinition().scenePrefab);
        }

        public bool HasCheckpoint()
        {
            return checkpoint != null;
        }

        #endregion
    }

    /// <summary>
    /// Only isActive, lastNodeId, positionNodeId and teamType are saved; the definition, node
    /// references and path fields are marked NonSerialized and XmlIgnore and start empty after a
    /// load.
    /// </summary>
    [Serializable]
    public class HeistTeamState : ICloneable
    {
        public bool isActive = false;
        
        // serialized representatives of active nodes
        public string lastNodeId;
        /// <summary>
        /// Set by CommitRun to the node the run was started towards.
        /// </summary>
        public string positionNodeId;

        public Logic.Heist.HeistTeam teamType;
        
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public Logic.Heist.TeamDefinition teamDefinition;
        
        #region Pathfinding
        
        /// <summary>
        /// The node passed to InitRun; cleared by CommitRun and ResetAfterFail.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public string targetNodeId;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public string activeNodeId;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public Logic.Graph.Nodes.Map.HeistMapNode lastDataNode;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public Logic.Graph.Nodes.Map.HeistMapNode activeDataNode;
        /// <summary>
        /// Ids of the nodes left through MoveToNextNode during the current run; cleared by
        /// CommitRun.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public List<string> runNodeIds = new List<string>();
        /// <summary>
        /// Remaining connections of the run in order; the inNode of the first one is the next node
        /// to enter.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public List<Connection> currentNodePath = new List<Connection>();
        
        #endregion

        #region Setup

        public void Init(Logic.Heist.TeamDefinition definition, Logic.Graph.Nodes.Map.HeistMapNode lastNode)
        {
            teamDefinition = definition;
            lastDataNode = lastNode;

            runNodeIds = new List<string>();
            currentNodePath = new List<Connection>();
        }

        #endregion
        
        #region Run Control

        /// <summary>
        /// A HeistInit target starts the path with the first connection of its first out point and
        /// becomes lastDataNode. Any other target gets a path found by name from lastDataNode,
        /// which must be set. The first connection is then consumed at once. For example, a path
        /// c1, c2, c3 makes c1's inNode active and leaves c2, c3. For a HeistInit, targetNodeId is
        /// the init node while the active node is the one after it.
        /// </summary>
        public void InitRun(Logic.Graph.Node targetNode)
        {
            if (targetNode is Logic.Graph.Nodes.Map.HeistInit)
            {
                currentNodePath = new List<Connection>();
                currentNodePath.Add(targetNode.OutPoints[0].connections[0]);
                lastDataNode = targetNode as Logic.Graph.Nodes.Map.HeistMapNode;
            }
            else
            {
                currentNodePath = lastDataNode.GetPathToNodeWithName(targetNode.name);
                if (currentNodePath == null)
                {
                    throw new Exception("Unable to find path to next node! (" + lastDataNode.id + "/" + lastDataNode.name + ") -> (" + targetNode.id + "/" + targetNode.name + ")");
                }
            }

            targetNodeId = targetNode.id;
            // The cast below throws InvalidCastException if that node is not a HeistMapNode.
            var firstNode = currentNodePath[0].inNode;
            currentNodePath.RemoveAt(0);
            activeNodeId = firstNode.id;
            activeDataNode = (Logic.Graph.Nodes.Map.HeistMapNode)firstNode;
        }

        /// <summary>
        /// Only allowed once the path is used up, so a planned path is never extended this way;
        /// AddConnectionToPath appends without that check.
        /// </summary>
        public void AddNextConnection(Connection connection)
        {
            if (currentNodePath.Count != 0)
            {
                throw new Exception("Node path should be empty!");
            }
            currentNodePath.Add(connection);
        }

        /// <summary>
        /// Records the node being left, then enters the inNode of the next connection and drops
        /// that connection. The id is appended before the empty check, so a call on an empty path
        /// still adds it before throwing.
        /// </summary>
        public void MoveToNextNode()
        {
            runNodeIds.Add(activeDataNode.id);
            if (currentNodePath.Count == 0)
            {
                throw new Exception("Empty node path!");
            }
            
            Logic.Graph.Nodes.Map.HeistMapNode nextNode = (Logic.Graph.Nodes.Map.HeistMapNode)currentNodePath[0].inNode;
            activeNodeId = nextNode.id;
            activeDataNode = nextNode;
            currentNodePath.RemoveAt(0);
        }

        /// <summary>
        /// The node the team stands on at the end becomes its last node, and the run's target
        /// becomes its position. currentNodePath is not cleared here.
        /// </summary>
        public void CommitRun()
        {
            lastNodeId = activeNodeId;
            lastDataNode = activeDataNode;

            positionNodeId = targetNodeId;
            targetNodeId = null;

            runNodeIds.Clear();
        }

        /// <summary>
        /// lastNodeId, lastDataNode and positionNodeId are kept, so the next InitRun paths from the
        /// last committed node.
        /// </summary>
        public void ResetAfterFail()
        {
            targetNodeId = null;
            activeNodeId = null;
            activeDataNode = null;

            runNodeIds = new List<string>();
        }

        #endregion

        #region Graph utilities

        public bool HasSetPath()
        {
            return this.currentNodePath.Count > 0;
        }

        public void AddConnectionToPath(Connection connection)
        {
            currentNodePath.Add(connection);
        }

        #endregion

        #region Clone

        /// <summary>
        /// teamDefinition and the node objects are shared with the original, not copied, while
        /// runNodeIds and currentNodePath start empty instead of being copied.
        /// </summary>
        public object Clone()
        {
            HeistTeamState clone = new HeistTeamState();
            clone.isActive = isActive;
            clone.lastNodeId = lastNodeId;
            clone.positionNodeId = positionNodeId;
            clone.teamType = teamType;
            clone.teamDefinition = teamDefinition;
            clone.targetNodeId = targetNodeId;
            clone.activeNodeId = activeNodeId;
            clone.lastDataNode = lastDataNode;
            clone.activeDataNode = activeDataNode;
            clone.runNodeIds = new List<string>();
            clone.currentNodePath = new List<Connection>();
            return clone;
        }

        #endregion
    }

    #region Loot Items
    
  

    
    /// <summary>
    /// Serialized form of a reward. lootValue is parsed as an int for Alertness, Money and HP,
    /// where int.Parse throws FormatException on other text, and is used as the card or asset id
    /// for Card and Asset. characterId is used only by Card and HP. Any other LootType throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    [Serializable]
    public struct Loot
    {
        public Logic.Loot.LootType lootType;
        public bool lootPositive;
        public string lootValue;
        public string characterId;

        public LootItem LootItem()
        {
            switch (this.lootType)
            {
                case Logic.Loot.LootType.Alertness:
                    return new LootItemAlertness(int.Parse(this.lootValue), this.lootPositive);
                case Logic.Loot.LootType.Card:
                    return new LootItemCard(this.characterId, this.lootValue, this.lootPositive);
                case Logic.Loot.LootType.Money:
                    return new LootItemMoney(int.Parse(this.lootValue), this.lootPositive);
                case Logic.Loot.LootType.Asset:
                    return new LootItemAsset(this.lootValue, this.lootPositive);
                case Logic.Loot.LootType.HP:
                    return new LootItemHP(this.characterId, int.Parse(this.lootValue), this.lootPositive);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        

        
    }
    
    [Serializable]
    public abstract class LootItem : ICloneable
    {

        /// <summary>
        /// The base Process throws NotImplementedException, so each subclass that gets processed
        /// must override it; every subclass shown does.
        /// </summary>
        public abstract object Clone();

        public virtual void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            throw new NotImplementedException();
        }
    }

    
    [Serializable]
    public class LootItemAlertness : LootItem
    {
        private int _points;
        private bool _positive;

        public LootItemAlertness(LootItemAlertness lootItemAlertness)
        {
            _points = lootItemAlertness._points;
            _positive = lootItemAlertness._positive;
        }

        public override object Clone()
        {
            return new LootItemAlertness(this);
        }

        public LootItemAlertness(int points, bool positive)
        {
            _points = points;
            _positive = positive;
        }

        /// <summary>
        /// A positive item is good for the player and lowers alertness. For example, 2 points
        /// positive calls DecreaseAlertness(2), and 2 points negative calls IncreaseAlertness(2).
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            if (_positive)
            {
                saveData.CurrentProgressScope().DecreaseAlertness(_points);
            }
            else
            {
                saveData.CurrentProgressScope().IncreaseAlertness(_points);
            }
        }
        
        public override string ToString()
        {
            return $"Loot - Alertness - points: {_points} positive {_positive}";
        }
    }
    
    
    [Serializable]
    public class LootItemHP : LootItem
    {
        private string _characterId;
        private int _hp;
        private bool _positive;

        public LootItemHP(LootItemHP lootItemHP)
        {
            _characterId = lootItemHP._characterId;
            _hp = lootItemHP._hp;
            _positive = lootItemHP._positive;
        }

        public override object Clone()
        {
            return new LootItemHP(this);
        }

        public LootItemHP(string characterId, int HP, bool positive)
        {
            _characterId = characterId;
            _hp = HP;
            _positive = positive;
        }

        /// <summary>
        /// _characterId may name several characters separated by commas, with no trimming. For
        /// example, "a,b" with 3 HP and positive false takes 3 HP from each of a and b.
        /// InvokeChange is called once after all changes.
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            var progress = saveData.CurrentProgressScope();
            var characterIds = _characterId.Split(",");
            foreach (var characterId in characterIds)
            {
                var character = progress.GetCharacter(characterId);
                character.SetHP(character.HP + (_positive ? 1 : -1) * _hp);
            }
            
            progress.InvokeChange();
        }
        
        public override string ToString()
        {
            return $"Loot - HP - character: {_characterId} hp: {_hp} positive {_positive}";
        }
    }
    
    [Serializable]
    public class LootItemAsset : LootItem
    {
        private string _assetID;
        private bool _positive;

        public LootItemAsset(LootItemAsset lootItemAsset)
        {
            _assetID = lootItemAsset._assetID;
            _positive = lootItemAsset._positive;
        }

        public override object Clone()
        {
            return new LootItemAsset(this);
        }

        public LootItemAsset(string assetID, bool positive)
        {
            _assetID = assetID;
            _positive = positive;
        }

        /// <summary>
        /// A positive item adds the asset and a negative one removes it.
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            
            if (_positive)
            {
                saveData.CurrentProgressScope().AddAsset(_assetID);
            }
            else
            {
                saveData.CurrentProgressScope().RemoveAsset(_assetID);
            }
        }
        
        public override string ToString()
        {
            return $"Loot - Asset - asset: {_assetID} positive: {_positive}";
        }
    }
    
    
    
    [Serializable]
    public class LootItemCard : LootItem
    {
        private string _characterId;
        private string _cardId;
        private bool _positive;

        public LootItemCard(LootItemCard lootItemCard)
        {
            _characterId = lootItemCard._characterId;
            _cardId = lootItemCard._cardId;
            _positive = lootItemCard._positive;
        }

        public override object Clone()
        {
            return new LootItemCard(this);
        }

        public LootItemCard(string characterId, string cardId, bool positive)
        {
            _characterId = characterId;
            _cardId = cardId;
            _positive = positive;
        }

        /// <summary>
        /// In every available deck, the card id is first followed along its upgrade chain, treating
        /// both null and empty upgradedToId as "not upgraded". For example, if A was upgraded to B
        /// and B to C, the change lands on C. Each matching record's limit then moves by one within
        /// 0 to 3 and the record becomes visible. For example, limit 3 with a positive item stays
        /// 3, and limit 0 with a negative one stays 0.
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            var currentProgressScope = saveData.CurrentProgressScope();
            foreach (var deckId in currentProgressScope.AvailableDecks())
            {
                var cardId = _cardId;
                for (int i = 0; i < currentProgressScope.GetDeckData(deckId).cardRecords.Length; i++)
                {
                    PlayerDeckData.CardDefinitionItemData cardRecord = currentProgressScope.GetDeckData(deckId).cardRecords[i];
                    if (cardRecord.cardId == cardId)
                    {
                        var upgradedToId = cardRecord.upgradedToId;
                        if (upgradedToId != null && upgradedToId.Length > 0)
                        {
                            cardId = cardRecord.upgradedToId;
                            // Restarts the scan so the new id is looked up across the deck again.
                            i = 0;
                        }
                    }
                }
                
                
                var index = 0;
                foreach (var cardrecord in currentProgressScope.GetDeckData(deckId).cardRecords)
                {
                    if (cardrecord.cardId == cardId)
                    {
                        // The foreach variable is a copy of the struct element, so the changed
                        // copy has to be written back at its index.
                        var newCard = cardrecord;
                        newCard.limit = Math.Clamp(newCard.limit + ((_positive ? 1 : -1)), 0, 3);
                        newCard.visible = true;
                        currentProgressScope.GetDeckData(deckId).cardRecords[index] = newCard;
                    }
                    
                    // Runs once for every record of that deck, not only for the changed ones.
                    if (deckId == (Constants.AlexPrimaryDeckId)) 
                    {
                        currentProgressScope.CheckAchievementBusinessIsBusiness(mainControl);
                    }

                    index++;

                }
            }
        }
        
        public override string ToString()
        {
            return $"Loot - Card - character: {_characterId} card: {_cardId} positive: {_positive}";
        }
    }
    
    # region Loot Item for Upgrades
        
    [Serializable]
    public class LootItemCardUpgrade : LootItem
    {
        public bool processed;
        public string upgradedToId;
        public string deckId;
        public string cardId;

        public LootItemCardUpgrade(LootItemCardUpgrade lootItemCard)
        {
            processed = lootItemCard.processed;
            upgradedToId = lootItemCard.upgradedToId;
            deckId = lootItemCard.deckId;
            cardId = lootItemCard.cardId;
        }

        public override object Clone()
        {
            return new LootItemCardUpgrade(this);
        }

        public LootItemCardUpgrade(string deckId, string cardId)
        {
            this.deckId = deckId;
            this.cardId = cardId;
        }
            
        /// <summary>
        /// Processing only sets the processed flag; upgradedToId is filled by the copy constructor
        /// alone.
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            processed = true;
        }
        
        public override string ToString()
        {
            return $"Loot - Card Upgrade - deck: {deckId} card: {cardId} processed: {processed} upgradedTo_Id: {upgradedToId}";
        }
    }

    #endregion
    
    
        
    [Serializable]
    public class LootItemMoney : LootItem
    {
        public int amount;
        public bool positive;

        public LootItemMoney(LootItemMoney lootItemMoney)
        {
            amount = lootItemMoney.amount;
            positive = lootItemMoney.positive;
        }

        public override object Clone()
        {
            return new LootItemMoney(this);
        }

        public LootItemMoney(int amount, bool positive)
        {
            this.amount = amount;
            this.positive = positive;
        }
            
        /// <summary>
        /// Money changes by the signed amount. The achievement check then sums the signed amounts
        /// of every money item in the current scope's loot. For example, +100, +50 and -30 sum to
        /// 120, and the achievement is tracked once that sum reaches the constant.
        /// </summary>
        public override void Process(Agents.Main.MainControl mainControl, SaveData saveData)
        {
            saveData.CurrentProgressScope().ModifyMoney((positive ? 1 : -1) * amount);
            
            if (saveData.CurrentProgressScope().GetLoot().OfType<LootItemMoney>().Sum(item => item.amount * (item.positive  ? 1 : -1)) >= Constants.SteamAchievementSilverHandMoneySum)
            {
                
                    mainControl.TrackAchievement("money_heist", true);
            }
            
        }
        
        public override string ToString()
        {
            return $"Loot - Money - amount: {amount} positive: {positive}";
        }
    }

    /// <summary>
    /// Copying this struct shares the cardRecords array, so changes through one copy are seen by
    /// the other; Clone makes a new array.
    /// </summary>
    [Serializable]
    public struct PlayerDeckData
    {
        
        
        [UnityEngine.SerializeField]
        public CardDefinitionItemData[] cardRecords;

     

        /// <summary>
        /// One line per record, followed by a blank line.
        /// </summary>
        public String DebugString()
        {
            var builder = "";
            foreach (var record in cardRecords)
            {
                builder += $"id:{record.cardId} count:{record.count} limit:{record.limit} visible:{record.visible} usage:{record.usageCount}\n";
            }

            builder += "\n";
            return builder;
        }

        /// <summary>
        /// First throws InvalidOperationException when the id is absent, and the record comes back
        /// by value, so edits to it do not reach the array.
        /// </summary>
        public PlayerDeckData.CardDefinitionItemData ById(string cardId)
        {
            return cardRecords.First(record => record.cardId == cardId);
        }

        /// <summary>
        /// The source record is copied before the loop, so its count and limit survive being zeroed
        /// and move to the upgraded record. For example, A with count 2 and limit 3 gives B 2 and
        /// 3, while A drops to 0 and 0, is hidden and points to B. The indexed assignments change
        /// the array elements in place.
        /// </summary>
        public void UpgradeCard(string cardId, string upgradedToId)
        {
            var original = cardRecords.First(record => record.cardId == cardId);
            for (int i = 0; i < cardRecords.Length; i++)
            {
                if (cardRecords[i].cardId == cardId)
                {
                    cardRecords[i].count = 0;
                    cardRecords[i].limit = 0;
                    cardRecords[i].visible = false;
                    cardRecords[i].upgradedToId = upgradedToId;
                }
                else if (cardRecords[i].cardId == upgradedToId)
                {
                    cardRecords[i].count = original.count;
                    cardRecords[i].limit = original.limit;
                    cardRecords[i].visible = true;
                }
            }
        }
        /// <summary>
        /// Reverses UpgradeCard. The original record takes the upgraded record's count and limit,
        /// becomes visible and loses its upgradedToId, while the upgraded record is zeroed and
        /// hidden. First throws when upgradedToId is not in the deck.
        /// </summary>
        public void DowngradeCard(string cardId, string upgradedToId)
        {
            var toDowngrade = cardRecords.First(record => record.cardId == upgradedToId);
            for (int i = 0; i < cardRecords.Length; i++)
            {
                if (cardRecords[i].cardId == cardId)
                {
                    cardRecords[i].count = toDowngrade.count;
                    cardRecords[i].limit = toDowngrade.limit;
                    cardRecords[i].visible = true;
                    cardRecords[i].upgradedToId = null;
                }
                else if (cardRecords[i].cardId == upgradedToId)
                {
                    cardRecords[i].count = 0;
                    cardRecords[i].limit = 0;
                    cardRecords[i].visible = false;
                }
            }
        }
        

        /// <summary>
        /// All record fields are value types or strings, so copying them field by field gives an
        /// independent deck.
        /// </summary>
        public PlayerDeckData Clone()
        {
            PlayerDeckData clone = new PlayerDeckData();
            clone.cardRecords = new CardDefinitionItemData[cardRecords.Length];
            for (int i = 0; i < cardRecords.Length; i++)
            {
                clone.cardRecords[i] = new CardDefinitionItemData()
                {
                    cardId = cardRecords[i].cardId,
                    count = cardRecords[i].count,
                    limit = cardRecords[i].limit,
                    usageCount = cardRecords[i].usageCount,
                    visible = cardRecords[i].visible, 
                    upgradedToId = cardRecords[i].upgradedToId
                };
            }

            return clone;
        }

        [Serializable]
        public struct CardDefinitionItemData
        {
            public int count;
            /// <summary>
            /// LootItemCard keeps this between 0 and 3.
            /// </summary>
            public int limit;
            public string cardId;
            public int usageCount;
            public bool visible;
            /// <summary>
            /// Null or empty means the card has not been upgraded.
            /// </summary>
            public string upgradedToId;
        }
    }
}
    #endregion
