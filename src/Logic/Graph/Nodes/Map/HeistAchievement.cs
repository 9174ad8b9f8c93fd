/*
 * Map node that records an achievement through TrackAchievement on entry and then finishes at
 * once, moving the team on to the next node.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistAchievement : HeistMapNode
    {
        public string achievementId;

        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            mainControl.TrackAchievement(this.achievementId, true);
            FinishNode(heistProgress, teamState, mainControl);
        }

    }
}
