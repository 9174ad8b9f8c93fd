/*
 * Dialogue node tagged with an outcome event type; Process ignores the type and continues through
 * its first out point.
 */
using Agents.HeistEvents.Dialogue;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueOutcomeEvent : DialogueNode
    {
        public OutcomeEventType Type;
        
        public override void Process(DialogueControl dialogue)
        {
            dialogue.MoveToNode(OutPoints[0] as OutPoint);
        }

    }
}
