using System.IO;
using System.Linq;
using Agents.MainMenu;
using CALRIVAN.Serialization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void StartGameOnAnEmptySlotRunsTheIntermissionGraphToItsFirstScreen()
        {
            using var run = new GameRun();
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            menu.profileSlotsList[0].empty.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            run.Until(() => main.activeScreen is Agents.Hub.HubControl hub && hub.state == CALRIVAN.Generics.ScreenControl.State.Resumed);
            Assert.True(main.currentProgress.started);
            Assert.Equal("intermission_1", main.currentProgress.currentIntermissionId);
            Assert.Empty(Engine.Errors);
        }
    }
}
