/*
 * Builds the main scene, aimed at the screen named by the first argument if there is one, logs
 * screens as they open, and runs the engine until that screen resumes or the main menu shows.
 */
using System;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = args.Length > 0 ? args[0] : null;
            Agents.Main.MainControl main;
            try
            {
                // Only an unknown scene name is caught here: its message is printed and Main
                // returns 1. With no name, or with a known DevScreens key, the exception
                // propagates.
                main = MainScene.Build(scene);
            }
            catch (ArgumentException e) when (scene != null && !MainScene.DevScreens.ContainsKey(scene))
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            var screens = new ScreenLog(main);
            screens.Logged += Console.WriteLine;
            var opened = Engine.RunUntil(() =>
            {
                screens.Update();
                return scene == null ? main.activeScreen is Agents.MainMenu.MainMenuControl : main.activeScreen.state == CALRIVAN.Generics.ScreenControl.State.Resumed;
            });
            Console.WriteLine((scene ?? "main menu") + (opened ? " open" : " did not open"));
            return opened && Engine.Errors.Count == 0 ? 0 : 1;
        }
    }
}
