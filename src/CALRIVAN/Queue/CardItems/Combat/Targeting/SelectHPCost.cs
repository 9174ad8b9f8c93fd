/*
 * Lets the player pick a health cost and saves it on the card. UpdateModifiers first adds an
 * HPCostModifier to the card's stats. Process opens the HP cost selector, capped by the acting
 * player's current HP, and SelectionComplete writes the chosen value into that same modifier
 * before closing the selector and completing the item. OnRemoveFromQueue unsubscribes and clears
 * the selector if the item is dropped early.
 */
#nullable enable
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectHPCost : Item<CombatState>
    {
        private CombatState _state = null!;
        private HPCostModifier? _modifier;
        /// <summary>
        /// True while SelectionComplete is still registered with the selector, so removal knows
        /// whether it must unsubscribe.
        /// </summary>
        private bool _subscribed;

        public bool automatic;

        public override void Process(CombatState state)
        {
            _state = state;
            _subscribed = true;
            _state.StartHPCostSelector(SelectionComplete, state.currentCombatPlayerControl.Model.HP, automatic);
        }

        /// <summary>
        /// This runs before Process: the modifier is added with its points unset and only gets the
        /// selected value in SelectionComplete.
        /// </summary>
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            _modifier = new HPCostModifier
            {
                id = "select_hp_cost",
            };
            stats.AddModifier(_modifier);
            walker.Next();
        }

        public void SelectionComplete()
        {
            if (_modifier != null)
            {
                // The guard skips the write when UpdateModifiers never ran for this item.
                _modifier.points = _state.HPCostSelector.hpCostValue;
            }
            _subscribed = false;
            _state.FinishHPCostSelector(SelectionComplete);
            _state.QueueItemCompleted();
        }

        /// <summary>
        /// A null _state means Process never ran, so there is no selector to close or clear.
        /// </summary>
        public override void OnRemoveFromQueue()
        {
            if (_state is null) return;
            if (_subscribed)
            {
                _state.FinishHPCostSelector(SelectionComplete);
            }
            _state.ClearHPCostSelector();
        }
    }
}
