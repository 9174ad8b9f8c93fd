/*
 * Dialogue-graph terminal step that ends the dialogue by passing this node's name to ExitDialogue;
 * it follows no output.
 */
using Agents.HeistEvents.Dialogue;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Points;
using Newtonsoft.Json;
using UnityEngine;
using OutPoint = Logic.Graph.Points.OutPoint;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueExit : DialogueNode
    {
        public override void Process(DialogueControl dialogue)
        {
            dialogue.ExitDialogue(this.name);
        }
    }
}
