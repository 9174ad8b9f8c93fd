/*
 * Moves this item's card to the current player's garbage pile and completes the queue item from
 * the animation callback. A preview completes immediately without moving anything.
 */
using Agents.Common;
using Animation;

namespace CALRIVAN.Queue.CardItems.Common.Misc
{
    public class MoveCardToGarbage : Item
    {
        private Agents.Common.CardsBaseState _state;

        public override void Process(CardsBaseState state)
        {
            var card = CardControl();

            _state = state;
            
            state.CurrentPlayersCardsControl().EvtMoveCardToGarbage(card, new Animation.Callback(Discarded));
        }

        private void Discarded()
        {
            _state.QueueItemCompleted();
            // Cleared after completion so the item keeps no state between runs.
            _state = null;
        }
        
        public override void PreviewProcess(CardsBaseState state)
        {
            state.QueueItemCompleted();
        }
    }
}
