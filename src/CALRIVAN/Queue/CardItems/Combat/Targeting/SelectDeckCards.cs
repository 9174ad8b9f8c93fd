/*
 * Asks the player to choose deck cards through the deck card selector and records the choice as a
 * "deck_cards" selector modifier. Process packs the public fields into a SelectionSetup and starts
 * the selector. SelectionComplete copies the selected cards, stores the modifier, unregisters
 * itself and completes the item. OnRemoveFromQueue handles an interrupted selection the same way
 * the other selectors do.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;
using CALRIVAN.Interaction.DeckCardSelector;
using static CALRIVAN.Interaction.HandCardSelector;
using Animation;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectDeckCards : Item<CombatState>
    {
        private CombatState _state;
        public DeckCardSelector.Kind targetKind;
        public DeckCardSelector.Cardinality targetCardinality;
        public bool automatic;
        public int size;
        private bool _subscribed;
        public DeckCardSelector.SelectionType[] cardTypes;
        
        public override void Process(CombatState state)
        { 
            _state = state;
            _subscribed = true;
            var setup = new DeckCardSelector.SelectionSetup
            {
                kind = targetKind,
                cardinality = targetCardinality,
                automatic = automatic,
                size = size,
                cardTypes = cardTypes
            };
            _state.StartDeckCardSelector(SelectionComplete, setup);
        }
        
        public void SelectionComplete()
        {
            _subscribed = false;
            // The modifier gets its own new list of the selected cards rather than the selector's
            // collection.
            var cards = new List<CardInstanceControl>();
            cards.AddRange(_state.DeckCardSelector.selectedCards);
            var modifier = new CardInstanceStats.CardsSelectorModifier
            {
                id = "deck_cards", cards = cards
            };
            // While the queue is running, the modifier goes into the queue handler's modifiers for
            // this run; otherwise it is attached to the card's own stats.
            if (_state.QueueStarted())
            {
                _state.QueueHandler().queueModifiers.Add(modifier);
            }
            else
            {
                CardControl().ObtainStats().AddModifier(modifier);
            }
            _state.FinishDeckCardSelector(SelectionComplete);
            _state.QueueItemCompleted();
        }


        public override void OnRemoveFromQueue()
        {
            if(_state == null)
                return;
            if (_subscribed)
            {
                _state.FinishDeckCardSelector(SelectionComplete);
            }
            _state.ClearDeckCardSelector();
        }
    }
}
