/*
 * Moves this item's card to the current player's grave. The queue item completes only when the
 * move's animation callback fires, which then drops the saved state.
 */
using Agents.Common;
using Animation;

namespace CALRIVAN.Queue.CardItems.Common.Misc
{
    public class MoveCardToGrave : Item
    {
        private Agents.Common.CardsBaseState _state;

        public override void Process(CardsBaseState state)
        {
            var card = CardControl();

            _state = state;
            
            state.CurrentPlayersCardsControl().EvtMoveCardToGrave(card, new Animation.Callback(Killed));
        }

        private void Killed()
        {
            _state.QueueItemCompleted();
            _state = null;
        }
    }
}
