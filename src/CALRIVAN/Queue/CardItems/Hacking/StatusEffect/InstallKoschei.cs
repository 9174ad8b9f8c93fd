/*
 * A hacking card queue item that attaches a new Koschei effect to each selected node that is not
 * Captured or Destroyed. While modifiers are gathered before play, it also tags its card's stats
 * with a virus modifier, the kind SelectTargetNode counts to tell the node selector that a virus
 * is active.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Interaction;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class InstallKoschei : Item<HackingState> {
        /// <summary>
        /// Holds the latest modifier made by UpdateModifiers; each call replaces it.
        /// </summary>
        private CardInstanceStats.CardStatsModifier _currentModifier;

        public override void Process(HackingState state)
        {
            foreach (var node in state.nodeSelector.SelectedNodes)
            {
                var status = node.CurrentStats().state;
                if (status == HackingNodeState.Captured || status == HackingNodeState.Destroyed)
                {
                    continue;
                }
                var effect = new Agents.HeistEvents.Hacking.Nodes.Effects.Koschei(node);
                node.AddEffect(effect);
            }
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            _currentModifier = new KoscheiCardModifier {id = "koschei"};
            stats.AddModifier(_currentModifier);
            // QueueWalker.Iterate advances only through Next, so without this call it would loop
            // on this item forever.
            walker.Next();
        }
        
        /// <summary>
        /// Adds the effect to the hovered node without the Captured or Destroyed check that Process
        /// makes.
        /// </summary>
        public override void PreviewProcess(HackingState state)
        {
            var hoveredNode = state.nodeSelector.CurrentlyHoveredNode();
            var node = hoveredNode;
            if (node != null)
            {
                var newEffect = new Agents.HeistEvents.Hacking.Nodes.Effects.Koschei(node);
                node.AddEffect(newEffect);
            }
            state.QueueItemCompleted();
        }

        public class KoscheiCardModifier : VirusCardModifier
        {
        }
    }
}
