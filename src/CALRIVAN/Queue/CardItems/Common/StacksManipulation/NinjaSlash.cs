/*
 * Returns one random TypeB card from the current player's garbage pile to hand. The queue item
 * completes when that move's animation callback fires. With no TypeB card in the garbage, it
 * completes at once.
 */
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue.CardItems.Common.StacksManipulation
{
    public class NinjaSlash : Item
    {
        private Agents.Common.CardsBaseState _state;
        
        public override void Process(CardsBaseState state)
        {
            var garbage = state.CurrentPlayersCardsControl().Garbage().Cards().Where(card => card.ObtainStats().type == CardInstanceStats.CardType.TypeB).ToList();

            if (!garbage.Any())
            {
                state.QueueItemCompleted();
                
                return;
            }

            _state = state;

            // Unity's integer Range excludes the upper bound, so the index stays within 0 to Count
            // - 1 of the non-empty list.
            var num = UnityEngine.Random.Range(0, garbage.Count());
            var card = garbage[num];
            state.CurrentPlayersCardsControl().EvtMoveCardToHand(card, new Animation.Callback(MovedToHand));
        }
        
        private void MovedToHand()
        {
            _state.QueueItemCompleted();
            _state = null;
        }
    }
}
