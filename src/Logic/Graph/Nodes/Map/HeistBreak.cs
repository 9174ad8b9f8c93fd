/*
 * Map node that ends a run segment: on entry it marks as Depleted each node reachable from the
 * active team's lastDataNode but not from its activeDataNode, commits the run, optionally stores a
 * checkpoint, saves and changes screen. It never finishes normally, and since it is neither
 * selectable nor passable, neighbour listings never offer it.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Map
{
    public class HeistBreak : HeistMapNode
    {
        public bool AlertOff;
        public bool Checkpoint;
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            
            var teamStateWithActiveNode = heistProgress.GetActiveTeam();
            var activeNodes = new Dictionary<string, HeistMapNode>();
            teamStateWithActiveNode.activeDataNode.ListConnectedNodes(true, activeNodes);

            var lastNodes = new Dictionary<string, HeistMapNode>();
            teamStateWithActiveNode.lastDataNode.ListConnectedNodes(true, lastNodes);

            // Example: if lastDataNode reaches X, Y, this break and Z while activeDataNode reaches
            // only Z, then X and Y become Depleted; this node's own id is removed from the list.
            var depletedNodeIds = lastNodes.Keys.Except(activeNodes.Keys).ToList();
            depletedNodeIds.Remove(this.id);
            foreach (var nodeId in depletedNodeIds)
            {
                if (!heistProgress.states.ContainsKey(nodeId))
                    heistProgress.states[nodeId] = new HeistNodeState();
                
                heistProgress.states[nodeId].value = HeistNodeState.State.Depleted;
            }
            
            // CommitRun receives true unless AlertOff is set; the depletion and checkpoint steps
            // come before SaveProgress and the screen change.
            mainControl.GlobalProgress().CommitRun(mainControl, !AlertOff);

            if (Checkpoint)
                heistProgress.StoreCheckpoint();
            
            mainControl.SaveProgress();
            mainControl.ScreenChange(mainControl.GetCurrentHeistDefinition().scenePrefab);
        }

        /// <summary>
        /// EnterNode changes screen instead of advancing the team, so the usual FinishNode step is
        /// refused with an exception.
        /// </summary>
        public override void FinishNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            
            throw new System.Exception("Finish node on break node should not be called!");
        }

        public override bool IsPassable(HeistProgress heistProgress)
        {
            return false;
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return false;
        }
    }
}
