/*
 * Reveals every hacking node whose current state is Invisible, leaves the others untouched, and
 * completes. The preview completes without revealing anything, so previewing changes no node.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Hacking;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class RevealAllNodes : Item<HackingState>
    {
        public override void Process(HackingState state)
        {
            foreach (var node in state.nodes)
            {
                var stats = node.CurrentStats();
                if (stats.state is HackingNodeState.Invisible)
                {
                    node.Reveal();
                }
            }
            
            state.QueueItemCompleted();
        }
        public override void PreviewProcess(HackingState state)
        {
            state.QueueItemCompleted();
        }
    }
}
