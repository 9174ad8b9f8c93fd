using System.Linq;
using Agents.Common.Utils;
using Agents.MainMenu;
using Agents.Main;
using AlvoNia;
using AlvoNia.Utilities.Steam;
using Agents.SettingsMenu;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DevToolsTests
    {
        [Fact]
        public void TheHelperTestingSceneOpensTheSteamPanelWhichTracksAnAchievement()
        {
            using var run = new GameRun();
            var main = run.Start("helper-testing");
            run.Until(() => Time.frameCount > 3);
            main.activeScreen.UI.transform.Find("SteamAchievements").GetComponent<Button>().onClick.Invoke();
            var panel = run.Helper<SteamAchievements>();
            panel.achievementIdText.text = "hardwired";
            panel.UI.transform.Find("TrackAchievement").GetComponent<Button>().onClick.Invoke();
            Assert.True(SteamUserStats.GetAchievement("hardwired", out var achieved) && achieved);
            Assert.Equal("true", main.GetProgressState("TRACK_ACHIEVEMENT::hardwired", ""));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CtrlShiftQTogglesTheDevToolsWithTheirFpsCounterInADevSceneAndAReleaseStartHidesThem()
        {
            using var run = new GameRun();
            run.Start("helper-testing");
            var fps = Object.FindObjectOfType<DisplayFPS>();
            run.Until(() => fps.GetComponent<TextMeshProUGUI>().text == "FPS: 60");
            Keyboard.current.ctrlKey.isPressed = Keyboard.current.shiftKey.isPressed = Keyboard.current.qKey.isPressed = true;
            run.Until(() => !fps.gameObject.activeInHierarchy);

            run.Start();
            Assert.Empty(Object.FindObjectsOfType<DevTools>());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SwitchingToTheGamepadSchemeHidesTheVirtualCursorAndSwitchingBackShowsIt()
        {
            using var run = new GameRun();
            var main = run.Start("helper-testing");
            var cursor = Object.FindObjectsOfType<RectTransform>(true).First(t => t.name == "VirtualCursor").gameObject;
            Gamepad.current = new Gamepad();
            main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            Assert.False(cursor.activeSelf);
            main.MainPlayerInput().SwitchCurrentControlScheme("Keyboard&Mouse");
            Assert.True(cursor.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SwitchingTheLanguageInTheSettingsTranslatesTheOpenMainMenu()
        {
            using var run = new GameRun();
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            var settingsButton = menu.menuButtonsGroup.transform.Find("Settings");
            Assert.Equal("Settings", settingsButton.GetComponentInChildren<TextMeshProUGUI>().text);
            settingsButton.GetComponent<Button>().onClick.Invoke();
            run.Helper<SettingsMenuControl>().languageDropdown.value = 1;
            Assert.Equal("Nastavení", settingsButton.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Empty(Engine.Errors);
        }
    }
}
