/*
 * A hacking card queue item that damages every node in the hacking state except the initial node,
 * but only the nodes that are currently Interactive. Nodes in any other listed state are passed
 * over, and a state outside the listed cases throws before the item completes. Preview runs the
 * same sweep, since the effect depends on neither a selection nor a hover.
 */
using System;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class HackAllNodes : Item<HackingState> {
        /// <summary>
        /// Amount passed to TakeDamage for each node that is hit.
        /// </summary>
        public int nodeDamage;

        public override void Process(HackingState state)
        {
            foreach (var node in state.nodes)
            {
                // The initial node is never hit, whatever its state.
                if (node == state.initialNode)
                    continue;
                // Example: with nodeDamage 3 and the nodes initial, Interactive and Captured, only
                // the Interactive node takes 3.
                switch (node.CurrentStats().state)
                {
                    case HackingNodeState.Noninteractive:
                        break;
                    case HackingNodeState.Captured:
                        break;
                    case HackingNodeState.Destroyed:
                        break;
                    case HackingNodeState.Invisible:
                        break;
                    case HackingNodeState.Inaccessible:
                        break;
                    case HackingNodeState.Interactive:
                        node.TakeDamage(nodeDamage);
                        break;
                    default:
                        // Throwing here skips QueueItemCompleted below, while nodes earlier in the
                        // loop keep the damage they already took.
                        throw new ArgumentOutOfRangeException();
                }
            }
            state.QueueItemCompleted();
        }

        public override void PreviewProcess(HackingState state)
        {
            foreach (var node in state.nodes)
            {
                if (node == state.initialNode)
                    continue;
                switch (node.CurrentStats().state)
                {
                    case HackingNodeState.Noninteractive:
                        break;
                    case HackingNodeState.Captured:
                        break;
                    case HackingNodeState.Destroyed:
                        break;
                    case HackingNodeState.Invisible:
                        break;
                    case HackingNodeState.Inaccessible:
                        break;
                    case HackingNodeState.Interactive:
                        node.TakeDamage(nodeDamage);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            state.QueueItemCompleted();
        }
    }
}
