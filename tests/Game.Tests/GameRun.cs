using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agents.Main;
using Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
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
            Until(() => (scene != null || Main.activeScreen is Agents.MainMenu.MainMenuControl) && Main.activeScreen.state == CALRIVAN.Generics.ScreenControl.State.Resumed);
            return Main;
        }

        public void Until(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds && !Engine.QuitRequested)
            {
                Engine.RunFrame();
                Screens?.Update();
            }
            Assert.True(condition(), "condition not reached; errors: " + string.Join("\n", Engine.Errors));
        }

        public static void Click(Component button) => button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        public static void Perform(GameRun run, string action, object value = null) => run.Main.InputActions().FindAction(action).Perform(value);

        public T Helper<T>() where T : CALRIVAN.Generics.ScreenControl => Main.activeScreenHelpers.OfType<T>().LastOrDefault();

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(SaveFolder, true);
        }
    }
}
