/*
 * Combat card control whose override ignores card selection and which can update the usage state
 * of cards with a given id.
 */
using System.Linq;
using UnityEngine;
using Agents.Common.Cards.CardInstance;
using Agents.Common;
namespace Agents.HeistEvents.Combat.Players.Cards
{
    public class CombatCardsControl : CardsControl<CombatControl, CombatState, CALRIVAN.Generics.Model, CALRIVAN.Generics.View>
    {
        public override void OnCardSelection(bool selected, CardInstanceControl selection, UnityEngine.EventSystems.BaseEventData pointereventdata)
        {
        }

        public void UpdateCardUsage(string cardId, int currentState)
        {
            // Every card with a matching cardId, across all piles that AllCards returns, gets the
            // new state; an unknown id changes nothing.
            foreach (CardInstanceControl card in AllCards().Where(card => card.cardId == cardId))
            {
                card.ObtainStats().cardUsage = currentState;
            }
        }
    }
}
