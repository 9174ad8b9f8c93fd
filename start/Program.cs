using System;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = args.Length > 0 ? args[0] : null;
            var main = MainScene.Build(scene);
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
