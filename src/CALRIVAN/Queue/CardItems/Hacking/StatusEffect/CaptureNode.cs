/*
 * A hacking card queue item that calls Capture on every node in the current selection, then
 * completes itself through state.QueueItemCompleted.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Interaction;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class CaptureNode : Item<HackingState>
    {
        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                node.Capture();
            }
            state.QueueItemCompleted();
        }
        
        /// <summary>
        /// Preview acts on the single hovered node instead of the selection; with nothing hovered
        /// it only completes.
        /// </summary>
        public override void PreviewProcess(HackingState state)
        {
            var hoveredNode = state.nodeSelector.CurrentlyHoveredNode();
            var node = hoveredNode;
            if (node != null)
            {
                node.Capture();
            }
            state.QueueItemCompleted();
        }
    }
}
