/*
 * Once at Start, applies value to the listed objects and scripts if global progress holds every
 * tag in the chosen scopes.
 */
using CALRIVAN;
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Common.Utils
{
	public class ToggleOnTag : Control
	{
		public bool lookInGlobal = false;
		public bool lookInHeist = false;
		public bool lookInRun = false;
		public bool value;
		public string[] tags;
		public GameObject[] gameObjects;
		public MonoBehaviour[] scripts;

		void Start()
		{
			Toggle();
		}

		private void Toggle()
		{
			// There is no else branch, so a failed check leaves the objects and scripts as they
			// were set up in the scene.
			if (MainControl.GlobalProgress().HasAllTags(tags, lookInGlobal, lookInHeist, lookInRun))
			{
				foreach (GameObject obj in gameObjects)
				{
					obj.SetActive(value);
				}

				foreach (MonoBehaviour obj in scripts)
				{
					obj.enabled = value;
				}
			}
		}
	}
}
