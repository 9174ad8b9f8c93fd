/*
 * A hacking card queue item that deals nodeDamage to every selected node, whatever state the node
 * is in, then completes the item.
 */
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Interaction;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class HackNode : Item<HackingState> {
        /// <summary>
        /// Amount passed to TakeDamage for each node that is hit.
        /// </summary>
        public int nodeDamage;

        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                node.TakeDamage(nodeDamage);
            }
            state.QueueItemCompleted();
        }
        
        /// <summary>
        /// Preview applies the same damage to the hovered node only, or to no node when nothing is
        /// hovered.
        /// </summary>
        public override void PreviewProcess(HackingState state)
        {
            var hoveredNode = state.nodeSelector.CurrentlyHoveredNode();
            var node = hoveredNode;
            if (node != null)
            {
                node.TakeDamage(nodeDamage);
            }
            state.QueueItemCompleted();
        }
    }
}
