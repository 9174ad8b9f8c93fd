/*
 * Turns off its own game object at start unless MainControl's development flag is set.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.Common.Utils
{
	public class DevTools : Control
	{
		void Start()
		{
			if (MainControl.development == false)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
