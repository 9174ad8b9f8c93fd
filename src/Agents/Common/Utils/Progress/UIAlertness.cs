/*
 * Shows current alertness out of the fixed heist maximum. It stays up to date by subscribing to
 * the progress scope taken in Awake, and unsubscribes from that same scope when destroyed.
 */
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.Common.Utils.Progress
{
	public class UIAlertness : Control
	{
		public TextMeshProUGUI alertnessTMP;
		CALRIVAN.Serialization.Progress _progressScope;

		public override void Awake()
		{
			base.Awake();
			// The scope is stored so that OnDestroy unsubscribes from the same object it
			// subscribed to.
			_progressScope = MainControl.CurrentProgressScope();
			_progressScope.SubscribeProgressChange(UpdateText);
			UpdateText(_progressScope);
		}

		void OnDestroy()
		{
			_progressScope.UnsubscribeProgressChange(UpdateText);
		}

		private void UpdateText(CALRIVAN.Serialization.Progress progress)
		{
			alertnessTMP.text = $"{progress.CurrentAlertness()}/{CALRIVAN.Serialization.HeistProgress.MaxAlertness}";
		}
	}
}
