/*
 * Guardian node whose Blow is routed to Capture, so destroying it counts as capturing. Each
 * non-preview capture adds one to the defeated-guardians statistic.
 */
using Agents.Common.Cards.CardInstance;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    // Garm's objective node. 
    // Requires to be blown up.
    public class HackingNodeGarmrControl : HackingNodeControl
    {
        public override void Capture()
        {
            base.Capture();
            
            if (!preview)
            {
                TrackStat("hacking_defeated_guardians_count", true, 1, true);
            }
        }

        public override void Blow()
        {
            Capture();
        }
    }
}
