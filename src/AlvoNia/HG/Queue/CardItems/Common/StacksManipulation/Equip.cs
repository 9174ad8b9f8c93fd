/*
 * Queue item that equips the card's item on its owner, switches the owner's view to its idle
 * animation, and moves the card to the equipment area. The item completes only when that move's
 * animation calls back.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue;

namespace AlvoNia.HG.Queue.CardItems.Common.StacksManipulation
{
    public class Equip: Item
    {
        /// <summary>
        /// Kept so the parameterless callback can complete the queue item.
        /// </summary>
        private CardsBaseState _state;

        public override void Process(CardsBaseState state)
        {
            _state = state;
            var playerControl = CardControl().ObtainStats().owner as CombatPlayerControl;
            playerControl.Model.Equipment = CardControl().equipmentItem;
            playerControl.ObtainView().viewScene.SetIdleAnimation();
            state.CurrentPlayersCardsControl().EvtMoveCardToEquipment(CardControl(), new Animation.Callback(Equpied));
        }

        private void Equpied()
        {
            _state.QueueItemCompleted();
        }
    }
}
