/*
 * Draws count cards for the current player, adjusted by every DrawModifier and then clamped. The
 * queue item completes only after every draw's animation callback has fired.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue.CardItems.Common.Basic
{
    public class DrawCards : Item
    {
        public int count;
        public bool limitToHandSize = false;
        private int _drawCount;
        private int _drawLimit;
        private Agents.Common.CardsBaseState _state;

        public override void Process(CardsBaseState state)
        {
            var requested = count;
            foreach (var modifier in state.QueueHandler().CardModifiers<CardInstanceStats.DrawModifier>())
            {
                requested = modifier.Apply(requested);
            }

            // Modifiers may push the count below zero, so it is floored at 0 before the other
            // limits apply.
            requested = Math.Max(0, requested);
            if (limitToHandSize)
            {
                var cur = state.CurrentPlayersCardsControl().Hand().CardsCount();
                var max = state.CurrentPlayersStats().handSize;
                // For example, 3 requested with 6 cards in hand and handSize 7 gives 1. A hand
                // already at or above its size gives 0 or less, which completes immediately below.
                requested = Math.Min(requested, max - cur);
            }

            var available = state.CurrentPlayersCardsControl().Deck().CardsCount();
            available += state.CurrentPlayersCardsControl().Garbage().CardsCount();
            // Deck plus garbage bounds the draw: 4 requested with 1 card in deck and 2 in garbage
            // draws 3.
            requested = Math.Min(requested, available);
            
            _drawLimit = requested;
            _drawCount = 0;

            _state = state;

            for (var i = 0; i < requested; i++)
            {
                state.CurrentPlayersCardsControl().EvtDrawCard(null, new Animation.Callback(CardDrawn));
            }

            if (requested <= 0)
            {
                state.QueueItemCompleted();
            }
        }

        private void CardDrawn()
        {
            // Each callback counts toward _drawLimit, so completion fires once, on the last draw.
            lock (this)
            {
                _drawCount += 1;

                if (_drawCount == _drawLimit)
                {
                    _state.QueueItemCompleted();
                }
            }
        }
    }
}
