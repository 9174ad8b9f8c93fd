/*
 * Map node that, on entry, sets the current progress scope's character state id to stateId and
 * then finishes at once, moving the team along.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistCharacterState : HeistMapNode
    {
        public string stateId;
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            
            mainControl.CurrentProgressScope().SetCurrentCharacterStateId(this.stateId);
            
            FinishNode(heistProgress, teamState, mainControl);
        }
    }
}
