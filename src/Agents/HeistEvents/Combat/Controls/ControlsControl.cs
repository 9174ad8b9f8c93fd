/*
 * Forwards start and pause requests to the root combat control as named messages: "EvtMainLoop"
 * with the argument "Start", and "EvtPause".
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Agents.HeistEvents.Combat.Controls
{
    public class ControlsControl : ChildControl<CombatControl, CombatState, Model, View>
    {
        public void SendStartGame()
        {
            RootControl.SendMessage("EvtMainLoop", "Start");
        }

        public void SendPauseGame()
        {
            RootControl.SendMessage("EvtPause");
        }
    }
}
