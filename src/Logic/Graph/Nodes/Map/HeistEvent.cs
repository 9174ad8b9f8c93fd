/*
 * Map node for a playable heist event: entering preloads the event named after the team's active
 * node and switches to its scene prefab when the preload callback fires, without finishing the
 * node. Finishing later records an objective completion when ObjectiveKind is set, then advances
 * as usual.
 */
using System.Collections.Generic;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;
using Logic.Graph.Nodes.Common;

namespace Logic.Graph.Nodes.Map
{
    public class HeistEvent : HeistMapNode
    {
        public HeistNodeType NodeType;
        public bool Alertness;
        
        public HeistNodeState InitState;
        
        public HeistObjectiveKind ObjectiveKind;
        public int ObjectiveOrder;
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            
            mainControl.PreloadHeistEvent(
                heistProgress.heistId,
                teamState.activeDataNode.name,
                new Animation.Callback(() =>
                {
                    // Event definitions are matched by eventName against the active node's name as
                    // read when the callback runs.
                    var heistEvent = mainControl.GetCurrentHeistDefinition().events.Find(heistEvent => heistEvent.eventName == teamState.activeDataNode.name);
                    mainControl.ScreenChange(heistEvent.scenePrefab);
                }),
                true
            );
        }

        public List<TextOption> TextOptions = new();
        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return true;
        }

        public override void FinishNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            // Recorded before base.FinishNode, which enters the next node, so that node already
            // sees the completion event.
            if(this.ObjectiveKind != HeistObjectiveKind.None)
                heistProgress.runProgress.AddMapEvent(new HeistMapObjectiveCompleted(this.name));
            
            base.FinishNode(heistProgress, teamState, mainControl);
            
        }
    }
}
