/*
 * Draws the cards chosen in the deck card selector one at a time. Each draw's callback starts the
 * next draw, and the queue item completes only when the list is empty.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Animation;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class CarefulPlanning : Item<CombatState>
    {
        private List<CardInstanceControl> cardsToDraw = new List<CardInstanceControl>();
        private CombatState _state;
        
        public override void Process(CombatState state)
        {
            // This is the selector's own list object, so removing drawn cards here empties the
            // selector's list as well.
            cardsToDraw = state.DeckCardSelector.selectedCards;
            _state = state;
            Drawing();
        }
        
        /// <summary>
        /// Recursive through callbacks: each EvtDrawCard call is handed Drawing as its completion,
        /// so draws run strictly in sequence. An empty selection completes immediately.
        /// </summary>
        public void Drawing()
        {
            if (cardsToDraw.Count == 0) {
                _state.QueueItemCompleted();
                return;
            }
            var card = cardsToDraw[0];
            cardsToDraw.Remove(card);
            _state.CurrentPlayersCardsControl().EvtDrawCard(card, new Callback(Drawing));
        }
    }
}
