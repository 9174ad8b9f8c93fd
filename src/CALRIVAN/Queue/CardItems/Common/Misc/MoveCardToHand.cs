/*
 * Returns this item's card to the current player's hand. The queue item completes from the move's
 * animation callback, which then clears the saved state.
 */
using Agents.Common;
using Animation;

namespace CALRIVAN.Queue.CardItems.Common.Misc
{
    public class MoveCardToHand : Item
    {
        private Agents.Common.CardsBaseState _state;

        public override void Process(CardsBaseState state)
        {
            var card = CardControl();

            _state = state;
            
            state.CurrentPlayersCardsControl().EvtMoveCardToHand(card, new Animation.Callback(Returned));
        }

        private void Returned()
        {
            _state.QueueItemCompleted();
            _state = null;
        } 
    }
}
