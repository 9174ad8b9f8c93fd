/*
 * Replaces the current player's whole hand with the same number of freshly drawn cards. Process
 * snapshots the hand, sends each card to the garbage, and counts the finished discard animations
 * in the shared counters. Only after the last discard finishes does it start the draws. It then
 * counts the finished draws and completes the queue item after the last one, so the next item
 * waits for the full swap.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players.Cards;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class ChangeOfClips : Item<CombatState>
    {
        /// <summary>
        /// Snapshot of the hand, reused between runs. Iterating this copy rather than the live hand
        /// keeps the loop stable while cards leave it.
        /// </summary>
        private List<CardInstanceControl> _cardsToDiscard = new();
        private int _currentHandSize;
        private int _discardedCardsCount;
        private int _drawnCardsCount;

        public override void Process(CombatState state)
        {
            var cardsControl = state.currentCombatPlayerControl.combatCardsControl;
            _cardsToDiscard.Clear();
            _cardsToDiscard.AddRange(cardsControl.Hand().Cards());
            // The hand size is fixed here and used as the target for both counters. A three-card
            // hand means three discards, then three draws.
            _currentHandSize = _cardsToDiscard.Count;
            _discardedCardsCount = 0;
            _drawnCardsCount = 0;
            // With an empty hand no callback would ever fire, so the item must complete here or
            // the queue would stall.
            if (_currentHandSize == 0)
            {
                state.QueueItemCompleted();
                return;
            }
            foreach (var card in _cardsToDiscard)
            {
                cardsControl.EvtMoveCardToGarbage(card, new Animation.Callback(
                    new Animation.Callback.CallbackEvent(() =>
                    {
                        lock (_cardsToDiscard)
                        {
                            _discardedCardsCount++;
                            // Draws start only once every discard has finished. This keeps the new
                            // cards from landing in the hand while the old ones are still moving
                            // out.
                            if (_discardedCardsCount == _currentHandSize)
                            {
                                for (var i = 0; i < _currentHandSize; i++)
                                {
                                    // A null card is passed, as in the other draw calls here, and
                                    // each draw reports back through its own callback.
                                    cardsControl.EvtDrawCard(null, new Animation.Callback(
                                        new Animation.Callback.CallbackEvent(() =>
                                        {
                                            lock (this)
                                            {
                                                _drawnCardsCount++;
                                                // Completion happens exactly once, when the draw
                                                // counter reaches the original hand size.
                                                if (_drawnCardsCount == _currentHandSize)
                                                {
                                                    state.QueueItemCompleted();
                                                }
                                            }
                                        })));
                                }
                            }
                        }
                    })));
            }
        }
    }
}
