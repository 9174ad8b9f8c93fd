/*
 * Hosts one play session of the game for a test. It points the save path at a fresh temporary
 * folder, builds the main scene and advances the engine frame by frame until a condition holds.
 * Start must run before the input and helper methods, since they read Main; NewGame calls Start
 * itself when no main menu is showing. Dispose resets the engine and deletes the folder, so each
 * test disposes its run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agents.Hub;
using Agents.Main;
using Agents.MainMenu;
using Agents.WorldMap;
using Agents.WorldMap.MissionModal;
using CALRIVAN.Generics;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// Each run gets its own folder, which the constructor sets as
        /// Application.persistentDataPath, so one test's saves are not read by another.
        /// </summary>
        public readonly string SaveFolder = Directory.CreateTempSubdirectory("heist-tests").FullName;
        public MainControl Main;
        public ScreenLog Screens;

        public GameRun()
        {
            Application.logToConsole = false;
            Application.persistentDataPath = SaveFolder;
        }

        public MainControl Start(string scene = null)
        {
            Main = MainScene.Build(scene);
            Screens = new ScreenLog(Main);
            // With no scene name, the run waits for the main menu. A named scene only needs its
            // first screen to be resumed.
            Until(() => (scene != null || Main.activeScreen is MainMenuControl) && Main.activeScreen.state == ScreenControl.State.Resumed);
            return Main;
        }

        public HubControl NewGame()
        {
            // Uses the menu already showing or starts one, then clicks the empty entry of the
            // first profile slot. The hub only counts as ready once the saving screen is gone.
            Click(((Main?.activeScreen as MainMenuControl) ?? (MainMenuControl)Start().activeScreen).profileSlotsList[0].empty);
            Until(() => Main.activeScreen is HubControl { state: ScreenControl.State.Resumed } && !Main.savingScreen.gameObject.activeSelf);
            return (HubControl)Main.activeScreen;
        }

        public void StartHeist()
        {
            if (Main.activeScreen is HubControl hub) Click(hub, "Buttons/WorldMap");
            Until(() => Main.activeScreen is WorldMapControl { state: ScreenControl.State.Resumed });
            Click(((WorldMapControl)Main.activeScreen).scrollView.content.Find("heist_1"));
            Click(Helper<MissionModalControl>().dialog.primaryBtn);
        }

        public void Until(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            // The loop stops when the condition holds, when the time limit passes or when the
            // engine asks to quit. The final assert re-checks the condition and lists the engine's
            // errors in the failure message.
            while (!condition() && clock.Elapsed.TotalSeconds < seconds && !Engine.QuitRequested)
            {
                Engine.RunFrame();
                Screens?.Update();
            }
            Assert.True(condition(), "condition not reached; errors: " + string.Join("\n", Engine.Errors));
        }

        public static void Click(Component button) => button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        public static void Click(GameObject parent, string path) => Click(parent.transform.Find(path));

        public static void Click(ScreenControl screen, string path) => Click(screen.UI.gameObject, path);

        public static void Perform(GameRun run, string action, object value = null) => run.Main.InputActions().FindAction(action).Perform(value);

        public static void Submit(GameRun run, GameObject target)
        {
            EventSystem.current.SetSelectedGameObject(target);
            Perform(run, "UI/Submit");
        }

        /// <summary>
        /// Returns the most recently opened helper of type T, or null when none is open.
        /// </summary>
        public T Helper<T>() where T : ScreenControl => Main.activeScreenHelpers.OfType<T>().LastOrDefault();

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(SaveFolder, true);
        }
    }
}
