/*
 * Checks the pause menu over the hub. Pause on the main menu opens nothing, while on the hub it
 * pauses the active screen, and Resume closes the menu again. Cancel reopens it, and Exit to menu
 * returns to a resumed main menu with no progress loaded.
 */
using Agents.MainMenu;
using Agents.PauseMenu;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PauseMenuTests
    {
        [Fact]
        public void PauseAndCancelOpenThePauseMenuOverTheHubResumeClosesItAndExitGoesToTheMainMenu()
        {
            using var run = new GameRun();
            var main = run.Start();
            // Pause is performed before any game exists, to show that the main menu ignores it.
            main.InputActions().FindAction("UI/Pause").Perform();
            Assert.Empty(main.activeScreenHelpers);
            run.NewGame();

            main.InputActions().FindAction("UI/Pause").Perform();
            var pause = run.Helper<PauseMenuControl>();
            Assert.Equal(ScreenControl.State.Paused, main.activeScreen.state);
            Assert.True(pause.resetIntermissionBtn.activeSelf);
            // Buttons are found by object name under the helper's UI and their onClick is invoked
            // directly.
            pause.UI.transform.Find("Resume").GetComponent<Button>().onClick.Invoke();
            Assert.Empty(main.activeScreenHelpers);
            Assert.Equal(ScreenControl.State.Resumed, main.activeScreen.state);

            main.InputActions().FindAction("UI/Cancel").Perform();
            pause = run.Helper<PauseMenuControl>();
            Assert.NotNull(pause);
            pause.UI.transform.Find("ExitToMenu").GetComponent<Button>().onClick.Invoke();
            run.Until(() => main.activeScreen is MainMenuControl menu && menu.state == ScreenControl.State.Resumed);
            Assert.Null(main.currentProgress);
            Assert.Empty(main.activeScreenHelpers);
            Assert.Empty(Engine.Errors);
        }
    }
}
