/*
 * Base for heist map graph nodes, linked from OutPoints to the inNode of each connection.
 * UpdateNodeStates walks outward from a node, writing active and visible flags into
 * heistProgress.states by node id, and ListSelectableNodes offers direct neighbours. Subclasses
 * call EnterNode first, which only logs, do their work, then usually call FinishNode, which
 * advances the team and asks MainControl to enter the next node, chaining entries.
 * GetPathToNodeWithName and ListConnectedNodes search the graph depth-first.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Main;
using CALRIVAN.Serialization;
using Newtonsoft.Json;
using Sentry;
using UnityEngine;
using Unity.Services.Analytics;

namespace Logic.Graph.Nodes.Map
{
    public class HeistMapNode : Node
    {
        public virtual bool IsSelectable(HeistProgress heistProgress)
        {
            return false;
        }

        /// <summary>
        /// Passable defaults to true, so ordinary nodes are listed as next steps; HeistLock and
        /// HeistBreak override it.
        /// </summary>
        public virtual bool IsPassable(HeistProgress heistProgress)
        {
            return true;
        }

        /// <summary>
        /// Collects direct neighbours over every output that are selectable or passable; a node
        /// linked by two connections appears twice.
        /// </summary>
        public virtual List<HeistMapNode> ListSelectableNodes(HeistProgress heistProgress)
        {
            var result = new List<HeistMapNode>();
            foreach (var out_point in this.OutPoints)
            {
                var connectedNodes = out_point.connections.Select(connection => connection.inNode).Cast<HeistMapNode>();
                result.AddRange(connectedNodes.Where(connectedNode => connectedNode.IsSelectable(heistProgress) || connectedNode.IsPassable(heistProgress)));
            }

            return result;
        }

        public virtual void UpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive, bool shouldBeVisible)
        {
            if(!heistProgress.states.ContainsKey(this.id)) heistProgress.states[this.id] = new HeistNodeState();
            
            // Init nodes are forced to Depleted on every update, so they never turn Active.
            if (this is HeistInit) heistProgress.states[this.id].value = HeistNodeState.State.Depleted;
            
            // Value only rises to Active here; a later call with false does not clear it, and
            // Depleted is kept.
            if (shouldBeActive && heistProgress.states[this.id].value != HeistNodeState.State.Depleted)
            {
                heistProgress.states[this.id].value = HeistNodeState.State.Active;
            }

            var nodeProgress = heistProgress.states.ContainsKey(this.id) ? heistProgress.states[this.id] : new HeistNodeState();
            if (nodeProgress.value == HeistNodeState.State.Depleted)
            {
                heistProgress.states[this.id] = nodeProgress;
            }
            // Unlike value, visible is overwritten on each visit, so the last path to reach a node
            // decides it; the node must also be in currentNodes.
            heistProgress.states[this.id].visible = shouldBeVisible && currentNodes.Contains(this);

            // There is no visited set, so a node reachable along several paths is updated once per
            // path.
            foreach (var out_point in this.OutPoints)
            {
                var connectedNodes = out_point.connections.Select(connection => connection.inNode as HeistMapNode);
                foreach (var connectedNode in connectedNodes)
                {
                    connectedNode.UpdateNodeStates(heistProgress, currentNodes, shouldBeActive, shouldBeVisible);
                }
            }
        }
        
        public virtual void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            Debug.Log("entering: " + (this.name != null ? this.name : "-") + " " + this.id + " " + this.GetType().Name);
            SentrySdk.AddBreadcrumb(
                "enter node " + (this.name != null ? this.name : "-") + " " + this.id + " " + this.GetType().Name,
                "heist-map-state"
            );

            AnalyticsService.Instance.CustomData("nodeEnter", new Dictionary<string, object>
            {
                {"itemId", this.id},
                {"itemName", this.name != null ? this.name : "-"},
                {"itemType", this.GetType().Name},
            });
        }

        public virtual void FinishNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            Debug.Log("finishing: " + this.name);

            // if no active outgoing connection - add the only one (normal)
            if (!teamState.HasSetPath())
            {
                teamState.AddConnectionToPath(OutPoints[0]?.connections[0]);
            }
            // The path is queued before the move, and EnterActiveNode is called only after
            // MoveToNextNode has followed it.
            teamState.MoveToNextNode();

            mainControl.EnterActiveNode();
        }
        
        /// <summary>
        /// Returns the connections from this node to the first node found with that name, or null;
        /// direct neighbours are checked before any deeper search. Example: for A→B→C, searching
        /// "C" from A fails directly, B returns [B→C], and A prepends A→B to give [A→B, B→C].
        /// </summary>
        public virtual List<Connection> GetPathToNodeWithName(string nodeName)
        {
            // try direct outgoing connections first
            foreach (var connectionPoint in this.OutPoints)
            {
                foreach (var connection in connectionPoint.connections)
                {
                    if (connection.inNode.name == nodeName)
                    {
                        return new List<Connection> { connection };
                    }
                }
            }
            
            // deep dive
            foreach (var connectionPoint in this.OutPoints)
            {
                foreach (var connection in connectionPoint.connections)
                {
                    var onward = (connection.inNode as HeistMapNode).GetPathToNodeWithName(nodeName);
                    if(onward != null)
                    {
                        onward.Insert(0, connection);
                        return onward;
                    }
                }
            };

            return null;
        }
        
        /// <summary>
        /// Adds reachable nodes to result keyed by id; this node is included only if it is
        /// reachable from itself. The ContainsKey check stops recursion on cycles and skips nodes
        /// already found; with recursively false only direct neighbours are added.
        /// </summary>
        public virtual void ListConnectedNodes(bool recursively, Dictionary<string, HeistMapNode> result)
        {
            var connectedNodes = new List<HeistMapNode>();
            foreach (var connectionPoint in this.OutPoints)
            {
                foreach (var connection in connectionPoint.connections)
                {
                    connectedNodes.Add(connection.inNode as HeistMapNode);
                }
            };
            
            // deep dive

            foreach (var connectedNode in connectedNodes)
            {
                if (result.ContainsKey(connectedNode.id))
                    continue;
                
                result.Add(connectedNode.id, connectedNode);
                if(recursively) connectedNode.ListConnectedNodes(recursively, result);
            }
        }
    }
}
