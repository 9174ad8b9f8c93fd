/*
 * Opens the hand-card selector with this item's configured kind, cardinality, size, automatic flag
 * and title, then waits. When the selection finishes, the chosen cards go into a
 * CardsSelectorModifier that is added to the queue's card modifiers, where later items such as
 * TransformCardSelectionModifier read them. The selector is closed and the item completes. Removal
 * before completion unsubscribes and clears the selector.
 */
#nullable enable
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectHandCards : Item<CombatState>
    {
        private CombatState _state = null!;
        /// <summary>
        /// Set while SelectionComplete is registered, so OnRemoveFromQueue can undo the
        /// registration.
        /// </summary>
        private bool _subscribed;

        public HandCardSelector.Kind targetKind;
        public HandCardSelector.Cardinality targetCardinality;
        public int targetSize;
        public bool automatic;
        public string? titleTextId;

        public override void Process(CombatState state)
        {
            _subscribed = true;
            _state = state;
            _state.StartHandCardSelector(SelectionComplete, new HandCardSelector.SelectionSetup
            {
                kind = targetKind,
                cardinality = targetCardinality,
                size = targetSize,
                automatic = automatic,
                titleTextId = titleTextId,
            });
        }

        public void SelectionComplete()
        {
            _subscribed = false;
            // Create new modifier and store hand cards as metadata
            var playerCards = new List<CardInstanceControl>();
            // The selected cards are put into a new list, so the modifier keeps its own list and
            // is not the selector's collection.
            playerCards.AddRange(_state.HandCardSelector.SelectedCards);
            var modifier = new CardsSelectorModifier
            {
                id = "hand_cards",
                cards = playerCards
            };
            // The modifier is added before FinishHandCardSelector and QueueItemCompleted so it is
            // already present when the next queue item runs.
            _state.QueueHandler().CardModifiers().Add(modifier);
            _state.FinishHandCardSelector(SelectionComplete, true);
            _state.QueueItemCompleted();
        }

        public override void OnRemoveFromQueue()
        {
            if (_state is null) return;
            if (_subscribed)
            {
                // This uses the same finish call as normal completion, passing the same true flag,
                // before the selector is cleared.
                _state.FinishHandCardSelector(SelectionComplete, true);
            }
            _state.ClearHandCardSelector();
        }
    }
}
