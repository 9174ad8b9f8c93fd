/*
 * Shows how many copies of a black-market card are owned. UpdateIndicators fills up to three
 * indicators from the item's Limit and Count. When Limit equals three, it also hides the price,
 * shows the checkmark and dims the card's front to half opacity.
 */
using Agents.UI.Components;
using Agents.HeistEvents.Combat.Players;
using UnityEngine;

namespace Agents.BlackMarket
{
	public class BlackMarketCardSlot: MonoBehaviour{
		private static readonly int CardLimit = 3;

		public GameObject newItemIndicator;
		public Nameplate priceTag;
		public GameObject checkmark;
		public AlvoNia.Agents.Common.IndicatorsControl indicatorsControl;
		public AlvoNia.Agents.Common.CardSlotControl cardSlotControl;

		/// <summary>
		/// Indicators at or past Limit get None, owned copies get Full and the rest get Empty; for
		/// example, Limit 2 and Count 1 give Full, Empty, None.
		/// </summary>
		public void UpdateIndicators(CardDefinitionItem deckItem)
		{
			for (int i = 0; i < CardLimit; i++)
			{
				var state = AlvoNia.Agents.Common.IndicatorsControl.IndicatorState.None;
				if (i < deckItem.Limit)
				{
					if (deckItem.Count >= i + 1)
						state = AlvoNia.Agents.Common.IndicatorsControl.IndicatorState.Full;
					else
						state = AlvoNia.Agents.Common.IndicatorsControl.IndicatorState.Empty;
				}

				indicatorsControl.SetIndicator(i, state);
			}

			// The sold-out look is applied only here, so a call with a lower Limit does not
			// restore the price tag, checkmark or alpha.
			if (deckItem.Limit == CardLimit)
			{
				priceTag.gameObject.SetActive(false);
				checkmark.gameObject.SetActive(true);
				cardSlotControl.card.ObtainView().SetFrontAlpha(0.5f);
			}
		}
	}
	
}
