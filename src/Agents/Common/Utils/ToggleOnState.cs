/*
 * On every resume, reads a progress state and applies value to the listed objects and scripts when
 * the state is one of values, and the opposite of value otherwise.
 */
using System.Linq;
using CALRIVAN;
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Common.Utils
{
	public class ToggleOnState : Control
	{
		public string stateId;
		public string[] values;
		public bool value;
		public GameObject[] gameObjects;
		public MonoBehaviour[] scripts;

		public override void OnResume(ScreenControl.ScreenResult result = null)
		{
			base.OnResume(result);
			Toggle();
		}

		private void Toggle()
		{
			string state = MainControl.ProgressState(stateId);
			// For example, with value true, a matching state shows the objects and enables the
			// scripts, and any other state hides and disables them.
			bool value1 = values.Contains(state);
			foreach (GameObject obj in gameObjects)
			{
				obj.SetActive(value1 ? value : !value);
			}
			foreach (MonoBehaviour obj in scripts)
			{
				obj.enabled = value1 ? value : !value;
			}
		}
	}
}
