/*
 * Drives the game from a fresh GameRun through the splash and the main menu, and checks how save
 * slots show, new game, continue, delete, credits, the gamepad cursor and quitting. Slot files are
 * written straight through SerializationManager before run.Start, so the menu's first load sees
 * them. Each test disposes its GameRun through using. All but the last test end by asserting that
 * Engine.Errors is empty, so any error logged along the way fails them.
 */
using System.Linq;
using Agents.Hub;
using Agents.MainMenu;
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// Writes a minimal started save to the production save path, serialized the same way it is
        /// saved, so that the next run.Start sees this slot as occupied. Only slot, started and the
        /// intermission id are set, and every other SaveData field keeps its default.
        /// </summary>
        internal static void SaveStartedSlot(int slot)
        {
            var save = new SaveData { slot = slot, started = true, currentIntermissionId = "intermission_1" };
            // The path is computed first because Save takes both the serialized text and its
            // destination.
            var path = SerializationManager.SaveDataPath(Agents.Main.MainControl.Environment.Production, slot);
            SerializationManager.Save(Agents.Main.MainControl.Environment.Production, slot, SerializationManager.Serialize(Agents.Main.MainControl.Environment.Production, save), path);
        }

        [Fact]
        public void TheSplashEndsLoadingCompletesAndTheMainMenuShowsTheSavedSlots()
        {
            using var run = new GameRun();
            // Slot 1 is written before Start so the initial load includes it, while slot 0 has no
            // file; the two slots then show opposite views.
            SaveStartedSlot(1);
            var main = run.Start();
            Assert.Equal(new[] { "SplashScreen", "MainMenu" }, run.Screens.Opened);
            // The two times are compared after rounding both to one decimal place, so the menu
            // must open within about 0.05 seconds of the splash duration.
            Assert.Equal(Start.MainScene.SplashDuration, Time.time, 1);
            var menu = (MainMenuControl)main.activeScreen;
            Assert.True(menu.profileSlotsList[0].empty.gameObject.activeSelf);
            Assert.False(menu.profileSlotsList[0].save.gameObject.activeSelf);
            Assert.True(menu.profileSlotsList[1].save.gameObject.activeSelf);
            Assert.False(menu.profileSlotsList[1].empty.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void StartGameOnAnEmptySlotRunsTheIntermissionGraphToItsFirstScreen()
        {
            using var run = new GameRun();
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            // Play only reveals the slot group; the empty view of slot 0 is then the entry that
            // starts a new game.
            Click(menu.menuButtonsGroup, "Play");
            Assert.True(menu.profileSlotsGroup.activeSelf);
            Click(menu.profileSlotsList[0].empty);
            // The new game runs through the intermission graph before the hub appears, so the test
            // waits until the hub is both active and resumed before checking progress.
            run.Until(() => main.activeScreen is HubControl hub && hub.state == ScreenControl.State.Resumed);
            Assert.True(main.currentProgress.started);
            Assert.Equal("intermission_1", main.currentProgress.currentIntermissionId);
            Assert.Equal("Hub", main.currentProgress.hubScreenId);
            Assert.Equal("initial", main.currentProgress.CurrentProgressScope().GetCurrentCharacterStateId());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ContinueGameLoadsTheSavedSlot()
        {
            using var run = new GameRun();
            SaveStartedSlot(2);
            var main = run.Start();
            // The save view of slot 2 is clicked, not its empty view, which continues that slot
            // rather than starting over.
            Click(((MainMenuControl)main.activeScreen).profileSlotsList[2].save);
            run.Until(() => main.activeScreen is HubControl);
            // Assert.Same requires the current progress to be the very object held in
            // saveSlots[2], not an equal copy.
            Assert.Same(main.saveSlots[2], main.currentProgress);
            Assert.Equal(2, main.currentProgress.slot);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void DeleteSlotThroughItsModalEmptiesTheSlotAndItsFile()
        {
            using var run = new GameRun();
            SaveStartedSlot(0);
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            // Delete only opens a confirmation modal, and the slot stays intact until the dialog's
            // primary button is clicked.
            Click(menu.profileSlotsList[0].save.deleteButton);
            var dialog = run.Helper<Agents.UI.ScreenHelpers.DialogScreenHelper>().GetDialog<MessageDialogControl>();
            Click(dialog.primaryBtn);
            // Confirming must close the modal and leave no helper screen stacked over the menu.
            Assert.Empty(main.activeScreenHelpers);
            Assert.True(menu.profileSlotsList[0].empty.gameObject.activeSelf);
            // Reloading from disk checks that the file itself no longer holds a started save, not
            // just that the on-screen view changed.
            main.LoadSaves();
            Assert.False(main.saveSlots[0].started);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CreditsOpenAndCloseTheGamepadHidesTheCursorAndExitGameQuitsThroughItsConfirmation()
        {
            using var run = new GameRun();
            var main = run.Start();
            var menu = (MainMenuControl)main.activeScreen;
            Click(menu.menuButtonsGroup, "Credits");
            // The credits helper is an instantiated prefab, hence the "(Clone)" suffix Unity adds
            // to its name.
            Assert.Equal("Credits(Clone)", main.activeScreenHelpers.Single().name);
            main.DismissHelperScreen();
            // A gamepad is set as current and the control scheme switched to it.
            // FindObjectsOfType(true) includes inactive objects, so the virtual cursor is still
            // found once it is hidden.
            UnityEngine.InputSystem.Gamepad.current = new UnityEngine.InputSystem.Gamepad();
            main.MainPlayerInput().SwitchCurrentControlScheme("Gamepad");
            Assert.False(Object.FindObjectsOfType<RectTransform>(true).First(t => t.name == "VirtualCursor").gameObject.activeSelf);
            Click(menu.menuButtonsGroup, "Exit");
            // Exit only opens a confirmation dialog, and quitting is requested once UI/Submit
            // confirms it.
            Assert.False(Engine.QuitRequested);
            Assert.NotNull(run.Helper<Agents.UI.ScreenHelpers.DialogScreenHelper>().GetDialog<MessageDialogControl>());
            main.InputActions().FindAction("UI/Submit").Perform();
            Assert.True(Engine.QuitRequested);
        }
    }
}
