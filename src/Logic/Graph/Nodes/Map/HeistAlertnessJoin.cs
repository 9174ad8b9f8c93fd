/*
 * Merge point for HeistAlertnessFork branches. Its UpdateNodeStates only notes whether any
 * incoming call was active or visible, writing no state and not recursing;
 * ContinueUpdateNodeStates, called by the fork after its branches, runs the normal update onward
 * with the fork's flags ANDed with those notes.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Graph.Nodes.Map
{
    public class HeistAlertnessJoin : HeistMapNode
    {
        /// <summary>
        /// Only ever set to true in this class, so a true from any earlier update stays for the
        /// life of the instance.
        /// </summary>
        private bool _anyActive;
        private bool _anyVisible;

        public override void UpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive, bool shouldBeVisible)
        {
            if(shouldBeActive) _anyActive = true;
            if(shouldBeVisible) _anyVisible = true;
        }
        
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);

            FinishNode(heistProgress, teamState, mainControl);
        }

        public void ContinueUpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive, bool shouldBeVisible)
        {
            base.UpdateNodeStates(heistProgress, currentNodes, shouldBeActive && _anyActive, shouldBeVisible && _anyVisible);
        }
    }
}
