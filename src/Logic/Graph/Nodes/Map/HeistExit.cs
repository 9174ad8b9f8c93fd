/*
 * Map node that closes the heist on entry: it commits the run, passing false, and then commits the
 * heist. It neither finishes the node nor changes screen here.
 */
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Logic.Graph.Nodes.Map
{
    public class HeistExit : HeistMapNode
    {
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            mainControl.GlobalProgress().CommitRun(mainControl, false);
            mainControl.GlobalProgress().CommitHeist(mainControl);
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return true;
        }
    }
}
