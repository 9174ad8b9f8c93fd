/*
 * Dialogue node carrying a required loot condition by character, type and value; its Process
 * returns at once without advancing the graph.
 */
using Agents.HeistEvents.Dialogue;
using UnityEngine;
using static Logic.Loot;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialoguePrerequisite : DialogueNode
    {
        public string CharacterId;
        public LootType Type;
        public string Value;

        public override void Process(DialogueControl dialogue)
        {
            return;
        }
    }
}
