/*
 * Dialogue data node holding a loot grant for a character; its Process always throws, so the
 * walker must not call it.
 */
using System;
using Agents.HeistEvents.Dialogue;
using static Logic.Loot;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueLoot : DialogueNode
    {
        public string title;
        
        public string CharacterId;
        public LootType Type;
        public string Value;
        public bool Positive;
        
        public override void Process(DialogueControl dialogueControl)
        {
            throw new System.InvalidCastException("Toto tu by sa nemalo nikdy zavolat");
        }
    }
}
