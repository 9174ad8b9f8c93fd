/*
 * Adds a Vukodlak effect to each selected hacking node that is not Captured or Destroyed, then
 * completes. UpdateModifiers tags the card with a VukodlakCardModifier, a VirusCardModifier
 * subtype. The preview adds the effect to the hovered node, if there is one, without the state
 * check.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Hacking;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using Agents.HeistEvents.Hacking.Nodes.Effects;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class InstallVukodlak : Item<HackingState>
    {
        private CardInstanceStats.CardStatsModifier _currentModifier;

        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                var stats = node.CurrentStats();
                // Captured and Destroyed nodes are skipped and get no effect.
                if (stats.state is HackingNodeState.Captured or HackingNodeState.Destroyed) continue;
                
                var vukodlak = new Vukodlak(node);
                node.AddEffect(vukodlak);
            }

            state.QueueItemCompleted();
        }
        
        /// <summary>
        /// Adds nothing to VirusCardModifier; it gives the "vukodlak" modifier its own type.
        /// </summary>
        public class VukodlakCardModifier : VirusCardModifier
        {
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            _currentModifier = new VukodlakCardModifier {id = "vukodlak"};
            stats.AddModifier(_currentModifier);
            walker.Next();
        }
        
        public override void PreviewProcess(HackingState state)
        {
            var node = state.nodeSelector.CurrentlyHoveredNode();
            if (node != null)
            {
                var vukodlak = new Vukodlak(node);
                node.AddEffect(vukodlak);
            }

            state.QueueItemCompleted();
        }
    }
}
