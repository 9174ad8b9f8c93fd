/*
 * A hacking card queue item that damages the neighbours of each selected node, hitting only
 * neighbours that are Interactive or Noninteractive. Invisible, Inaccessible, Captured and
 * Destroyed neighbours are skipped, and an unlisted state throws before the item completes. A
 * selected node takes no damage from its own pass. Preview runs the same logic starting from the
 * hovered node.
 */
using System;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Interaction;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class HackConnectedNodes : Item<HackingState>
    {
        /// <summary>
        /// Amount passed to TakeDamage for each neighbour that is hit.
        /// </summary>
        public int nodeDamage;

        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                // Each selected node walks its own connections, so a neighbour shared by two
                // selected nodes is hit twice; with nodeDamage 2 it takes 4.
                foreach (var connection in node.ConnectedNodes())
                {
                    switch (connection.CurrentStats().state)
                    {
                        // Noninteractive falls through to the Interactive case, so both are
                        // damaged here, unlike HackAllNodes, which damages only Interactive nodes.
                        case HackingNodeState.Noninteractive:
                        case HackingNodeState.Interactive:
                            connection.TakeDamage(nodeDamage);
                            break;
                        case HackingNodeState.Invisible:
                            break;
                        case HackingNodeState.Inaccessible:
                            break;
                        case HackingNodeState.Captured:
                            break;
                        case HackingNodeState.Destroyed:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            state.QueueItemCompleted();
        }
        
        public override void PreviewProcess(HackingState state)
        {
            var hoveredNode = state.nodeSelector.CurrentlyHoveredNode();
            // With nothing hovered, the preview damages nothing and only completes.
            if (hoveredNode != null)
            {
                foreach (var destination in hoveredNode.ConnectedNodes())
                {
                    switch (destination.CurrentStats().state)
                    {
                        case HackingNodeState.Noninteractive:
                        case HackingNodeState.Interactive:
                            destination.TakeDamage(nodeDamage);
                            break;
                        case HackingNodeState.Invisible:
                            break;
                        case HackingNodeState.Inaccessible:
                            break;
                        case HackingNodeState.Captured:
                            break;
                        case HackingNodeState.Destroyed:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            state.QueueItemCompleted();
        }
    }
}
