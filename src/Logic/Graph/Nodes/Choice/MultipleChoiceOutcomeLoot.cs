/*
 * Choice-graph node that stores an outcome description. Both Process and MoveToNext throw
 * NotImplementedException, so the walker must not call either on it.
 */
using UnityEngine;
using Agents.HeistEvents.Choice;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceOutcomeLoot : MultipleChoiceNode
    {
        public string description;
        
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            throw new System.NotImplementedException("!!!");
        }
        
        public void MoveToNext(ChoiceControl multipleChoiceControl)
        {
            throw new System.NotImplementedException("!!!");
        }
    }
}
