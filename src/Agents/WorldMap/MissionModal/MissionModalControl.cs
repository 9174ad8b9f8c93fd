/*
 * A dialog for starting the heist named by heistId, which must be set before SetHeist runs.
 * SetHeist preloads the heist. When loading calls back, it makes the registry entry the current
 * heist and fires the GoToHeist transition. Dismiss closes the helper screen.
 */
using Agents.Main;
using Agents.UI.ScreenHelpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Agents.WorldMap.MissionModal
{
    public class MissionModalControl : DialogScreenHelper
    {
        public string heistId;
        
        public void SetHeist()
        {
            MainControl.PreloadHeist(heistId, new Animation.Callback(() => {
                MainControl.SetCurrentHeist(MainControl.heistRegistry.heists[heistId], true);
                MainControl.Transition(Agents.Main.MainControl.Trigger.GoToHeist);
            }));
        }

        void OnStartMission(InputAction.CallbackContext obj)
        {
            SetHeist();
        }

        public void Dismiss()
        {
            MainControl.DismissHelperScreen(null, true);
        }
    }
}
