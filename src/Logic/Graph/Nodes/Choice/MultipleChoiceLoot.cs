/*
 * Choice-graph data node holding a loot grant. MultipleChoiceDecision finds it through in-point
 * connections and hands it to AddLoot, while its own Process always throws.
 */
using System;
using Agents.HeistEvents.Choice;
using static Logic.Loot;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceLoot : MultipleChoiceNode
    {
        public string title;
        public string CharacterId;
        public LootType Type;
        public string Value;
        public bool Positive;
        
        public override void Process(ChoiceControl multipleChoiceControl)
        {
            throw new System.InvalidCastException("Toto tu by sa nemalo nikdy zavolat");
        }
    }
}
