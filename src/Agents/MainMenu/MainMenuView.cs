/*
 * View holding the main menu's start and exit button references.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.MainMenu
{
    public class MainMenuView : View
    {
        public Button startBtn;
        public Button exitBtn;
    }
}
