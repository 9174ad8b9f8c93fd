using Agents.HeistEvents.Hacking.Nodes.Effects;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    // Heimdall's objective node.
    // Requires to be captured. Capturing Heimdall reveals whole map.
    public class HackingNodeHeimdallControl : HackingNodeControl
    {
        public override void Capture()
        {
            base.Capture();
            
            // A previewed capture stops here, with no stat tracked and no map reveal.
            if (preview)
            {
                return;
            }
            
            if (!preview)
            {
                TrackStat("hacking_defeated_guardians_count", true, 1, true);
            }

            RootControl.RevealAllNodes();
        }

        public override void Blow()
        {
            Capture();
        }

        // Activates effect that increases strength of surrounding given nodes when each round starts.
        public override void OnTurnInit(int currentTurn, int round)
        {
            base.OnTurnInit(currentTurn, round);

            // The effects are created only in round 0, so they are attached once.
            if (round != 0)
            {
                return;
            }

            HeimdallEffect heimdallEffect = new HeimdallEffect(this);
            AddEffect(heimdallEffect);

            // Each neighbour gets its own additional effect and +1 strength. Heimdall gains +1 per
            // neighbour, so 3 neighbours give it +3.
            foreach (HackingNodeConnection node in connections)
            {
                HackingNodeControl receiver = node.OtherNode(this);
                HeimdallAdditionalEffect
                    heiEffect = new HeimdallAdditionalEffect(receiver, this);
                heimdallEffect.AddSurrounding(receiver, heiEffect);
                receiver.AddEffect(heiEffect);

                //immediate + at the beginning of the round
                receiver.CurrentStats().strength++;
                CurrentStats().strength++;
            }
        }
    }
}
