/*
 * Dialogue node that jumps to another node by name.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Dialogue;
using UnityEngine;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueJump : DialogueNode
    {
        public string target;

        public override void Process(DialogueControl dialogue)
        {
            // Find returns the first node with that name, or null, in which case the next step
            // throws.
            var targetNode = dialogue.GetGraph().Nodes.Find(node => node.name == target);
            Connection hiddenConnection = new Connection();
            
            // A throwaway connection from a fresh out point into the target's first in point lets
            // MoveToNode follow the jump like any edge.
            hiddenConnection.Init(targetNode.InPoints.First(), new OutPoint(), targetNode, this);
            hiddenConnection.outPoint.connections = new List<Connection>();
            
            hiddenConnection.outPoint.connections.Add(hiddenConnection);
            dialogue.MoveToNode(hiddenConnection.outPoint as OutPoint);
        }
    }
}
