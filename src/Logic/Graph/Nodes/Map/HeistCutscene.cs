/*
 * Map node that preloads the heist event named after the team's active node and, once the preload
 * callback fires, switches to that event's scene prefab. EnterNode does not call FinishNode.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistCutscene : HeistMapNode
    {
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            mainControl.PreloadHeistEvent(heistProgress.heistId, teamState.activeDataNode.name, new Animation.Callback(() =>
            {
                // The lookup runs inside the callback, so it matches eventName against the active
                // node's name at that moment.
                var heistEvent = mainControl.GetCurrentHeistDefinition().events.Find(heistEvent => heistEvent.eventName == teamState.activeDataNode.name);
                mainControl.ScreenChange(heistEvent.scenePrefab);
            }), true);
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return true;
        }
    }
}
