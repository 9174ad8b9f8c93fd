/*
 * Choice-graph node tagged with an outcome event type; Process ignores the type and continues
 * through its first out point.
 */
using UnityEngine;
using Agents.HeistEvents.Choice;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceOutcomeEvent : MultipleChoiceNode
    {
        public OutcomeEventType Type;
        
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            multipleChoiceControl.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
