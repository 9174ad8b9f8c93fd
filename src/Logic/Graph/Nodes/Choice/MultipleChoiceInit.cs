/*
 * Entry node of a choice graph that only passes control on through its first out point.
 */
using Agents.HeistEvents.Choice;
using UnityEngine;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceInit : MultipleChoiceNode
    {
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            multipleChoiceControl.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
