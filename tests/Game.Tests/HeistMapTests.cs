using System.Linq;
using Agents.HeistEvents;
using Agents.HeistMap;
using Agents.HeistMap.Nodes;
using Agents.Hub;
using Agents.Main;
using Agents.MainMenu;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HeistMapTests
    {
        private static MainControl HeistMap(GameRun run)
        {
            var main = run.Start();
            ((MainMenuControl)main.activeScreen).profileSlotsList[0].empty.GetComponent<Button>().onClick.Invoke();
            run.Until(() => main.activeScreen is HubControl hub && hub.state == ScreenControl.State.Resumed);
            main.PreloadHeist("heist_1", new Animation.Callback(() =>
            {
                main.SetCurrentHeist(main.heistRegistry.heists["heist_1"], true);
                main.Transition(MainControl.Trigger.GoToHeist);
            }));
            run.Until(() => Map(main) is { interaction: true });
            return main;
        }

        private static HeistMapControl Map(MainControl main) => main.activeScreen as HeistMapControl;

        private static NodeItemControl Node(MainControl main, string name) =>
            Map(main).stages.Values.SelectMany(stage => stage.nodes).First(node => node.name == name);

        [Fact]
        public void StartingAHeistRunsToTheFirstBreakAndOpensTheMap()
        {
            using var run = new GameRun();
            var main = HeistMap(run);
            var map = Map(main);
            var progress = main.HeistProgress();
            Assert.True(progress.initRunFinished);
            Assert.True(progress.HasCheckpoint());
            Assert.Equal("start", progress.GetTeamState(Logic.Heist.HeistTeam.TeamA).lastNodeId);
            Assert.True(Node(main, "combat").activable);
            Assert.True(Node(main, "hacking").activable);
            Assert.False(Node(main, "choice").visible);
            Assert.Equal(2, map.teamPointerControls.Count);
            Assert.Equal("1/10", map.alertnessDisplayControl.alertCount.text);
            Assert.Equal("Deal with the guards", map.objectivesList.objectiveListItems.Single().title.text.text);
            Assert.True(map.assetsEmptyList.activeSelf);
            Assert.Empty(Engine.Errors);
        }
    }
}
