/*
 * Button click handlers for the combat controls panel. Each click goes straight to the linked
 * ControlsControl, so `control` must be assigned before a button is pressed.
 */
using UnityEngine;

namespace Agents.HeistEvents.Combat.Controls
{
    public class ControlsView : CALRIVAN.Generics.View
    {
        public ControlsControl control;
        public GameObject startBtn;
        public GameObject pauseBtn;

        public void OnStartClicked()
        {
            control.SendStartGame();
        }

        public void OnPauseClicked()
        {
            control.SendPauseGame();
        }
    }
}
