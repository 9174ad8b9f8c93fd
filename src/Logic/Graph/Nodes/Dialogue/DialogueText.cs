/*
 * Dialogue node that shows a text bubble for an actor, passing its own name and duration override.
 * It only advances when Continue is called.
 */
using Agents.HeistEvents.Dialogue;
using UnityEngine;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueText : DialogueNode
    {
        public string actor;
        public int durationOverride;

        public override void Process(DialogueControl dialogue)
        {
            dialogue.AddTextBubble(actor, name, durationOverride);
        }

        public void Continue(DialogueControl dialogue)
        {
            dialogue.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
