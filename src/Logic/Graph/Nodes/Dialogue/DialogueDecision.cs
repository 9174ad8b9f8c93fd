/*
 * Dialogue branch point: Process passes the option texts and this node's points to
 * DialogueControl, and SelectChoice maps a chosen text back to its index to grant loot and follow
 * the matching output.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Dialogue;
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;
using OutPoint = Logic.Graph.Points.OutPoint;
using Logic.Graph.Nodes.Common;
using Newtonsoft.Json;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueDecision : DialogueNode
    {
        public List<TextOption> TextOptions = new();

        public override void Process(DialogueControl dialogue)
        {
            List<string> choices = TextOptions.Select(option => option.text).ToList();
            dialogue.AddChoices(choices, this.InPoints, OutPoints);
        }

        public void SelectChoice(DialogueControl dialogue, string choiceId)
        {
            // The option text doubles as the choice id; with duplicate texts the first match wins.
            int choiceIndex = TextOptions.FindIndex(option => option.text == choiceId);
            // Option i owns input point i+1, so input point 0 is skipped; every DialogueLoot node
            // wired into that input is added before the dialogue moves on.
            IEnumerable<DialogueLoot> lootToAdd = InPoints[choiceIndex+1].connections
                .Where(connection => connection.outNode is DialogueLoot)
                .Select(connection => connection.outNode as DialogueLoot);
            foreach (DialogueLoot lootItem in lootToAdd)
                dialogue.AddLoot(lootItem);
            dialogue.MoveToNode(OutPoints[choiceIndex] as OutPoint);
        }
    }
}
