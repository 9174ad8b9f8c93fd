/*
 * Dialogue-graph step that adds optionId to the dialogue's hiddenOptionIds collection and then
 * continues along the node's first output.
 */
using Agents.HeistEvents.Dialogue;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Graph.Points;
using Newtonsoft.Json;
using UnityEngine;
using OutPoint = Logic.Graph.Points.OutPoint;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueHideOption : DialogueNode
    {
        public string optionId;

        public override void Process(DialogueControl dialogue)
        {
            dialogue.hiddenOptionIds.Add(optionId);
            dialogue.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
