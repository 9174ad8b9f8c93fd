/*
 * Map node that ends the heist the same way as a heist exit, committing the run and then the
 * heist, and then switches to the screen registered under "DemoExitScreen".
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Map
{
    public class HeistExitDemo : HeistMapNode
    {
        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            mainControl.GlobalProgress().CommitRun(mainControl, false);
            // Set between the two commits, so CommitHeist runs with redirection already true.
            mainControl.GlobalProgress().redirection = true;
            mainControl.GlobalProgress().CommitHeist(mainControl);
            mainControl.ScreenChange(mainControl.screenMap["DemoExitScreen"]);
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return true;
        }
    }
}
