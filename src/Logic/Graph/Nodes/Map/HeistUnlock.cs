/*
 * Map node that unlocks a HeistLock: output 0 is the normal continuation and the first connection
 * of output 1 points at the lock. Entering records a HeistMapZoneUnlockedEvent for that lock's id
 * in the run progress and then finishes. State propagation and connected-node listing follow only
 * output 0, so the lock link is not treated as a route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistUnlock : HeistMapNode
    {
        public int zone;

        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            heistProgress.runProgress.AddMapEvent(new HeistMapZoneUnlockedEvent(TargetLockNode().id));
            FinishNode(heistProgress, teamState, mainControl);
        }

        public override void UpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive,
            bool shouldBeVisible)
        {
            if(!heistProgress.states.ContainsKey(this.id)) heistProgress.states[this.id] = new HeistNodeState();

            // Active is written even over a Depleted state, and there is no HeistInit check,
            // unlike the base update.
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
            
            // Only output 0 is walked, so the lock node on output 1 is not updated from here.
            var freshNodes = OutPoints[0].connections.Select(connection => connection.inNode as HeistMapNode);
            foreach (var freshOne in freshNodes)
            {
                freshOne.UpdateNodeStates(heistProgress, currentNodes, shouldBeActive, shouldBeVisible);
            }
        }

        private Node TargetLockNode() => OutPoints[1]?.connections[0]?.inNode;
        /// <summary>
        /// Restricted to output 0, so HeistBreak's reachability comparison does not count the lock
        /// link.
        /// </summary>
        public override void ListConnectedNodes(bool recursively, Dictionary<string, HeistMapNode> result)
        {
            var connectedNodes = new List<HeistMapNode>();
            foreach (var connection in this.OutPoints[0].connections)
            {
                connectedNodes.Add(connection.inNode as HeistMapNode);
            }
            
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
