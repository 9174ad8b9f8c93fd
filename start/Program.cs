using System;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var main = MainScene.Build();
            var screens = new ScreenLog(main);
            screens.Logged += Console.WriteLine;
            var opened = Engine.RunUntil(() =>
            {
                screens.Update();
                return main.activeScreen is Agents.MainMenu.MainMenuControl;
            });
            Console.WriteLine(opened ? "main menu open" : "main menu did not open");
            return opened && Engine.Errors.Count == 0 ? 0 : 1;
        }
    }
}
