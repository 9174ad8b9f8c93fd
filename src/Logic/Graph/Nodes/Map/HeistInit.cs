/*
 * Map node with no entry work beyond the base logging: it finishes at once. The base
 * UpdateNodeStates always marks HeistInit nodes Depleted.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Heist;

namespace Logic.Graph.Nodes.Map
{
    public class HeistInit : HeistMapNode
    {
        public bool primary;
        public HeistTeam team;

        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            
            FinishNode(heistProgress, teamState, mainControl);
        }
    }
}
