/*
 * Opens the card type selector for the allowed cardTypes and completes the queue item once a
 * choice is made. _subscribed records whether SelectionComplete is still registered, so
 * OnRemoveFromQueue unregisters it only when the selection was interrupted, then clears the
 * selector.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;
using static CALRIVAN.Interaction.HandCardSelector;
using Animation;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectCardType : Item<CombatState>
    {
        private CombatState _state;
        public CardInstanceStats.CardType[] cardTypes;
        private bool _subscribed;
        
        public override void Process(CombatState state)
        { 
            _state = state;
            _subscribed = true;
            _state.StartCardTypeSelector(SelectionComplete, cardTypes);
        }
        
        public void SelectionComplete()
        {
            _subscribed = false;
            _state.FinishCardTypeSelector(SelectionComplete);
            _state.QueueItemCompleted();
        }


        public override void OnRemoveFromQueue()
        {
            // If Process never ran, no selector was started and there is nothing to clean up.
            if(_state == null)
                return;
            if (_subscribed)
            {
                _state.FinishCardTypeSelector(SelectionComplete);
            }
            _state.ClearCardTypeSelector();
        }
    }
}
