/*
 * Map node that, on entry, records a HeistMapStageChangeEvent with its stage name and major flag
 * in the run progress, then finishes at once.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistStageChange : HeistMapNode
    {
        public string stage;
        public bool major;
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            heistProgress.runProgress.AddMapEvent(new HeistMapStageChangeEvent(this.stage, this.major));
            FinishNode(heistProgress, teamState, mainControl);
        }
    }
}
