/*
 * Lets the player pick an AP amount that becomes this card's AP cost. UpdateModifiers attaches an
 * AP modifier to the card's stats during the queue walk. Process then opens the AP cost selector,
 * capped at the current player's AP. SelectionComplete writes the chosen value into that same
 * modifier, unregisters itself and completes the item.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;
using static CALRIVAN.Interaction.HandCardSelector;
using Animation;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectAPCost : Item<CombatState>
    {
        private CombatState _state;
        /// <summary>
        /// Holds the object UpdateModifiers attached so the choice lands on the card's stats; if
        /// UpdateModifiers never ran it stays null and the choice is not stored.
        /// </summary>
        private CardInstanceStats.ConstantAPModifier _modifier;
        /// <summary>
        /// True while SelectionComplete is registered with the selector, so OnRemoveFromQueue
        /// unregisters it only when needed.
        /// </summary>
        private bool _subscribed;
        public bool automatic;
        
        public override void Process(CombatState state)
        { 
            _state = state;
            _subscribed = true;
            _state.StartAPCostSelector(SelectionComplete, state.currentCombatPlayerControl.Model.AP, automatic);
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            _modifier = new CardInstanceStats.ConstantAPModifier {id = "select_ap_cost"};
            stats.AddModifier(_modifier);
            walker.Next();
        }
        
        public void SelectionComplete()
        {
            if (_modifier != null)
            {
                _modifier.AP = _state.APCostSelector.apCostValue;
            }
            _subscribed = false;
            _state.FinishAPCostSelector(SelectionComplete);
            _state.QueueItemCompleted();
        }


        public override void OnRemoveFromQueue()
        {
            if(_state == null)
                return;
            if (_subscribed)
            {
                _state.FinishAPCostSelector(SelectionComplete);
            }
            _state.ClearAPCostSelector();
        }
    }
}
