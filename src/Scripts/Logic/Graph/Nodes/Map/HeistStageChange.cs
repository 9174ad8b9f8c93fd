using Agents.Main;
using Agents.Main.Shared.Alerts;
using CALRIVAN.Serialization;
using Logic.Graph.Connections;
using Logic.Heist;
using Sirenix.Serialization;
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
