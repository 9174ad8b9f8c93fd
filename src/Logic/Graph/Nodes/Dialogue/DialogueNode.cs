/*
 * Base for dialogue-graph nodes, each of which implements Process against a DialogueControl.
 */
using Agents.HeistEvents.Dialogue;
using UnityEngine;

namespace Logic.Graph.Nodes.Dialogue
{
    public abstract class DialogueNode : Node
    {
        public abstract void Process(DialogueControl dialogue);
    }
}
