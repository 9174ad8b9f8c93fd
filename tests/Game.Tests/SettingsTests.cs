/*
 * Changes settings from the main menu and checks both that they apply at once and that they
 * persist. The language switch relabels the menu's Settings button in Czech, and the vSync toggle
 * drives QualitySettings.vSyncCount. After a second run.Start, the loaded configuration holds each
 * changed value and the language is applied again.
 */
using Agents.MainMenu;
using Agents.SettingsMenu;
using CALRIVAN;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsChangedFromTheMainMenuAreSavedToTheConfigFileAndReadOnTheNextStart()
        {
            using var run = new GameRun();
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            var settingsButton = menu.menuButtonsGroup.transform.Find("Settings");
            Assert.Equal("Settings", settingsButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            settingsButton.GetComponent<Button>().onClick.Invoke();
            var settings = run.Helper<SettingsMenuControl>();
            Assert.Equal(SettingsMenuControl.State.Resumed, settings.state);
            settings.audioVolumeMasterSlider.value = 0.25f;
            settings.audioVolumeMusicSlider.value = 0.5f;
            // Dropdown index 1 is expected to select "cs", and the button text must change without
            // reopening the menu.
            settings.languageDropdown.value = 1;
            // VSync is flipped from its current value and the new value recorded, so the checks
            // hold whatever the default is.
            settings.screenVSyncToggle.isOn = !settings.screenVSyncToggle.isOn;
            var vSync = settings.screenVSyncToggle.isOn;
            settings.subtitles.isOn = false;
            settings.autoadvanceDialoguesToggle.isOn = true;
            Assert.Equal("cs", I18n.language);
            Assert.Equal("Nastavení", settingsButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(vSync ? 1 : 0, QualitySettings.vSyncCount);
            settings.backButton.onClick.Invoke();
            Assert.Empty(main.activeScreenHelpers);
            Assert.Empty(Engine.Errors);

            // Starting again on the same run reloads the configuration, so the values checked
            // below come from the stored configuration rather than from the open menu.
            main = run.Start();
            var config = main.Configuration.data;
            Assert.Equal(0.25f, config.audioMasterVolume);
            Assert.Equal(0.5f, config.audioMusicVolume);
            Assert.Equal("cs", config.language);
            Assert.Equal("cs", I18n.language);
            Assert.Equal(vSync, config.vSync);
            Assert.False(config.subtitles);
            Assert.True(config.dialogueAutoAdvance);
            Assert.Empty(Engine.Errors);
        }
    }
}
