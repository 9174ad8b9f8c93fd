/*
 * Reveals each node in the node selector's selection when processed. The preview reveals only the
 * currently hovered node, if any. No node state is checked before Reveal.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Hacking;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class RevealNode : Item<HackingState>
    {
        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                node.Reveal();
            }
            
            state.QueueItemCompleted();
        }
        public override void PreviewProcess(HackingState state)
        {
            var node = state.nodeSelector.CurrentlyHoveredNode();
            if (node != null)
            {
                node.Reveal();
            }

            state.QueueItemCompleted();
        }
    }
}
