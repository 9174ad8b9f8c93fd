/*
 * Tracks which of a MainControl's screens are active between calls to Update, and reports each
 * newly active one by name through Opened and the Logged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Main;
using CALRIVAN.Generics;

namespace Start
{
    public class ScreenLog
    {
        private readonly MainControl _main;
        private List<ScreenControl> _open = new List<ScreenControl>();
        public readonly List<string> Opened = new List<string>();

        public ScreenLog(MainControl main) => _main = main;

        public event Action<string> Logged;

        public void Update()
        {
            // The truthiness check drops null or destroyed Unity objects. A screen that closes and
            // later reopens is reported as opened again.
            var open = new[] { _main.activeScreen, _main.loadingScreenControl }.Concat(_main.activeScreenHelpers)
                .Where(screen => screen && screen.gameObject.activeInHierarchy).ToList();
            foreach (var screen in open.Except(_open))
            {
                var name = screen.name.Replace("(Clone)", "");
                Opened.Add(name);
                Logged?.Invoke("screen opened: " + name);
            }
            _open = open;
        }
    }
}
