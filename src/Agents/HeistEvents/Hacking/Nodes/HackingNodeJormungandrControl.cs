using Agents.HeistEvents.Hacking.Nodes.Effects;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    // Jormungandr's objective node.
    // Requires to be blown up. Its strength is increasing each turn.
    public class HackingNodeJormungandrControl : HackingNodeControl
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

        // Each turn this node's strength is being increased.
        public override void OnTurnInit(int currentTurn, int round)
        {
            base.OnTurnInit(currentTurn, round);

            // No growth in round 0 or earlier.
            if (round <= 0)
            {
                return;
            }

            var state = CurrentStats().state;
            // Captured or destroyed nodes stop growing.
            if (state == HackingNodeState.Captured || state == HackingNodeState.Destroyed)
            {
                return;
            }

            // Strength grows by 3 per turn, for example 10, then 13, then 16.
            CurrentStats().strength += 3;
        }
    }
}
