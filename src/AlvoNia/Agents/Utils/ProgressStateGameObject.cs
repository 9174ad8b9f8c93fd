/*
 * On each resume, shows or hides groups of objects according to the player's progress. Every entry
 * maps a progress key to the states that turn its targets on, the states that turn them off, and a
 * default.
 */
using System.Linq;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;

namespace AlvoNia.Agents.Utils
{
    public class ProgressStateGameObject : Control
    {
        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
		
            foreach(var item in stateConfigs)
            {
                var state = MainControl.ProgressState(item.Key);
			
                var enabled = item.Value.enabledStates.Contains(state);
                var disabled = item.Value.disabledStates.Contains(state);
			
                if (enabled && disabled)
                {
                    Debug.LogError("Mark as enabled and disabled at the same time?");
                    Debug.Break();
                }

                // Disabled wins over enabled because it is applied last. Example: with default
                // false, a state listed only in enabledStates gives true; a state listed in both
                // logs the error, pauses the editor, and gives false.
                var targetState = item.Value.defaultState;
			
                if (enabled)
                {
                    targetState = true;
                }

                if (disabled)
                {
                    targetState = false;
                }
			
                foreach (var target in item.Value.targets)
                {
                    target.SetActive(targetState);
                }
            }
        }

        public GenericDictionary<string,StateConfig> stateConfigs = new GenericDictionary<string, StateConfig>();
    }
}
