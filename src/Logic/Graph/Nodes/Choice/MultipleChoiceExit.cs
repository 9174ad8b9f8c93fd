/*
 * Final choice-graph node: it hides the choice panel and finalizes, passing this node's own name.
 */
using Agents.HeistEvents.Choice;
using UnityEngine;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceExit : MultipleChoiceNode
    {
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            multipleChoiceControl.ChoicesVisibility(false);
            multipleChoiceControl.FinalizeNode(name);
        }
    }
}
