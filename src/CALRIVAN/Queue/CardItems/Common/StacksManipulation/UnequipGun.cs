/*
 * Unequips the first Gun card in the current player's equipment and completes the queue item when
 * the unequip callback fires.
 */
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;

namespace CALRIVAN.Queue.CardItems.Common.StacksManipulation
{
    public class UnequipGun : Item<CombatState>
    {
        private Agents.Common.CardsBaseState _state;
        public override void Process(CombatState state)
        {
            var card = state.CurrentPlayersCardsControl().Equipment().Cards()
                .FirstOrDefault(card => card.ObtainStats().type == CardInstanceStats.CardType.Gun);
            // Set before the null branch because UnequipComplete needs it in both paths.
            _state = state;
            // With no Gun equipped, the completion path runs directly so the queue still advances.
            if (card == null)
            {
                UnequipComplete();
                return;
            }

            card.equipmentItem.OnUnequip(state, new Animation.Callback(UnequipComplete));
        }

        private void UnequipComplete()
        {
            var owner = CardControl().ObtainStats().owner;
            _state.QueueItemCompleted();
            _state = null;
        }
    }
}
