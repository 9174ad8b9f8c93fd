/*
 * Choice-graph node that only carries a required loot condition (character, type and value); its
 * Process does nothing and does not advance the graph.
 */
using Agents.HeistEvents.Choice;
using static Logic.Loot;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoicePrerequisite : MultipleChoiceNode
    {
        public string title;
        public string CharacterId;
        public LootType Type;
        public string Value;

        public override void Process(ChoiceControl multipleChoiceControl)
        {
        }
    }
}
