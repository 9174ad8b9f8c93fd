/*
 * Map node that splits the route by alert state: output 1 is the normal branch, output 2 the alert
 * branch, and output 0 leads to the HeistAlertnessJoin that merges them. Selection, state
 * propagation and entry each choose the branch from heistProgress.IsAlerted(). UpdateNodeStates
 * feeds both branches before telling the join to continue, so the join has gathered its branch
 * flags by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistAlertnessFork : HeistMapNode
    {
        public override List<HeistMapNode> ListSelectableNodes(HeistProgress heistProgress)
        {
            var result = new List<HeistMapNode>();

            // Unlike the base listing, only the branch for the current alert state is offered,
            // filtered to selectable or passable nodes.
            var outConnections = heistProgress.IsAlerted() ? OutPoints[2].connections : OutPoints[1].connections;
            var connectedNodes = outConnections.Select(connection => connection.inNode).Cast<HeistMapNode>();
            result.AddRange(connectedNodes.Where(connectedNode => connectedNode.IsSelectable(heistProgress) || connectedNode.IsPassable(heistProgress)));

            return result;
        }

        public override void UpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive, bool shouldBeVisible)
        {
            if(!heistProgress.states.ContainsKey(this.id)) heistProgress.states[this.id] = new HeistNodeState();
            
            // Active is written here even over a Depleted state, unlike the base update.
            if (shouldBeActive)
            {
                heistProgress.states[this.id].value = HeistNodeState.State.Active;
            }

            var nodeProgress = heistProgress.states.ContainsKey(this.id) ? heistProgress.states[this.id] : new HeistNodeState();
            if (nodeProgress.value == HeistNodeState.State.Depleted)
            {
                heistProgress.states[this.id] = nodeProgress;
            }
            heistProgress.states[this.id].visible = shouldBeVisible && currentNodes.Contains(this);
            
            var isAlerted = heistProgress.IsAlerted();
            
            foreach (var normalBranch in OutPoints[1].connections.Select(connection => connection.inNode as HeistMapNode))
            {
                // A branch is active or visible only when the fork is and the alert state matches
                // it; the other branch receives false for both.
                normalBranch.UpdateNodeStates(heistProgress, currentNodes, !isAlerted && shouldBeActive, !isAlerted && shouldBeVisible);
            }
            
            foreach (var alertBranch in OutPoints[2].connections.Select(connection => connection.inNode as HeistMapNode))
            {
                alertBranch.UpdateNodeStates(heistProgress, currentNodes, isAlerted && shouldBeActive, isAlerted && shouldBeVisible);
            }

            // The first connection of output 0 must lead to a HeistAlertnessJoin or this cast
            // throws; it runs after both branches so the join's flags are already set.
            var restCardinal = ((HeistAlertnessJoin)OutPoints[0].connections[0].inNode);
            restCardinal.ContinueUpdateNodeStates(heistProgress, currentNodes, shouldBeActive, shouldBeVisible);
        }
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);

            if (!teamState.HasSetPath())
            {
                // A path already chosen is kept; otherwise the matching branch's first connection
                // is queued, so FinishNode skips its output-0 fallback.
                var outConnections = heistProgress.IsAlerted() ? OutPoints[2] : OutPoints[1];
                teamState.AddConnectionToPath(outConnections.connections[0]);
            }

            FinishNode(heistProgress, teamState, mainControl);
        }


    }
}
