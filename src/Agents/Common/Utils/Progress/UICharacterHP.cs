/*
 * Shows one character's HP as current/max. The text is refreshed on every progress change from the
 * scope taken in Awake, which is also the scope released in OnDestroy.
 */
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.Common.Utils.Progress
{
	public class UICharacterHP : Control
	{
		public string characterId;
		public TextMeshProUGUI hpTMP;
		CALRIVAN.Serialization.Progress _progressScope;

		public override void Awake()
		{
			base.Awake();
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
			// In development, a missing character logs a warning and shows X/Y instead of reading
			// its state. Outside development, GetCharacter is called anyway.
			if (MainControl.development && !progress.HasCharacter(characterId))
			{
				Debug.LogWarning($"Missing characted id {characterId}");
				hpTMP.text = "X/Y";
				return;
			}
			
			CharacterState state = progress.GetCharacter(characterId);
			hpTMP.text = $"{state.HP}/{state.MaxHP}";
		}
	}
}
