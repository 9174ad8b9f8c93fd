/*
 * Base for choice-graph nodes, each of which implements Process against a ChoiceControl.
 */
using Agents.HeistEvents.Choice;
using UnityEngine;

namespace Logic.Graph.Nodes.Choice
{
    public abstract class MultipleChoiceNode : Node
    {
        public abstract void Process(ChoiceControl multipleChoiceControl);
    }
}
