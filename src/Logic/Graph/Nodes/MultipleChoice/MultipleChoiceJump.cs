/*
 * Choice-graph node that jumps to another node by name.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Choice;
using UnityEngine;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.MultipleChoice
{
    public class MultipleChoiceJump : Choice.MultipleChoiceNode
    {
        public string target;
        
        public override void Process(ChoiceControl choice)
        {
            // Find returns the first node with that name, or null, in which case the next step
            // throws.
            var targetNode = choice.GetGraph().Nodes.Find(node => node.name == target);
            Connection hiddenConnection = new Connection();
            
            // A throwaway connection from a fresh out point into the target's first in point lets
            // MoveToNode follow the jump like any edge.
            hiddenConnection.Init(targetNode.InPoints.First(), new OutPoint(), targetNode, this);
            hiddenConnection.outPoint.connections = new List<Connection>();
            
            hiddenConnection.outPoint.connections.Add(hiddenConnection);
            choice.MoveToNode(hiddenConnection.outPoint as OutPoint);
        }
    }
}
