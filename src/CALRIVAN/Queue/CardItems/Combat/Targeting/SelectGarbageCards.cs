/*
 * Picks cards from the card owner's garbage pile without player input and publishes them as a
 * "garbage_cards" selector modifier on the queue handler. When any cardTypeFilters are given,
 * cards are narrowed to those types first. Cardinality.ALL takes every remaining card; otherwise
 * up to targetSize distinct cards are drawn at random. The item completes synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using CALRIVAN.Interaction;
using static CALRIVAN.Interaction.HandCardSelector;
using Animation;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class SelectGarbageCards : Item<CombatState>
    {
        /// <summary>
        /// Static, so every instance draws from one shared random sequence.
        /// </summary>
        private static Random random = new Random();
        
        public Cardinality targetCardinality;
        public CardInstanceStats.CardType[] cardTypeFilters;
        public int targetSize;

        public override void Process(CombatState state)
        {
            var selectedCards = new List<CardInstanceControl>();
            var availableCards = CardControl().ObtainStats().owner.CardsControl().Garbage().Cards();

            if (cardTypeFilters is { Length: > 0 })
            {
                availableCards = availableCards
                    .Where(card => cardTypeFilters.Contains(card.ObtainStats().type))
                    .ToList();
            }

            if (targetCardinality == Cardinality.ALL)
            {
                selectedCards.AddRange(availableCards);
            }
            else
            {
                var availableIndexes = new List<int>();
                for (var i = 0; i < availableCards.Count; i++)
                {
                    availableIndexes.Add(i);
                }
                
                // Removing each chosen index keeps picks distinct. For example, 5 candidates with
                // targetSize 3 yield 3 cards, while 2 candidates stop after 2. An empty pile
                // yields an empty list.
                while (availableIndexes.Count > 0 && selectedCards.Count < targetSize)
                {
                    var r = random.Next(availableIndexes.Count);
                    selectedCards.Add(availableCards[availableIndexes[r]]);
                    availableIndexes.RemoveAt(r);
                }
            }

            state.QueueHandler().CardModifiers().Add(new CardInstanceStats.CardsSelectorModifier
            {
                id = "garbage_cards", cards = selectedCards
            });

            state.QueueItemCompleted();
        }
    }
}
