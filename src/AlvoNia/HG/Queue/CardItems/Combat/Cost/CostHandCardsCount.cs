/*
 * Queue item that attaches a hand-size condition to a card's cost. UpdateModifiers adds the
 * modifier to the card's stats and moves the walker on, while Process completes at once because
 * the item has no work to do when the queue runs.
 */
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue;

namespace AlvoNia.HG.Queue.CardItems.Combat.Cost
{
    public class CostHandCardsCount : Item<CombatState>
    {
        /// <summary>
        /// -1 turns a bound off; both bounds are inclusive.
        /// </summary>
        public int minCards = -1;
        public int maxCards = -1;

        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            stats.AddModifier(new CostHandCardsModifier
            {
                id = "cost-hand-cards-count",
                minCards = minCards,
                maxCards = maxCards
            });
			
            walker.Next();
        }
        
        public class CostHandCardsModifier : CardInstanceStats.CostModifier
        {
            public int minCards;
            public int maxCards;

            public override bool Apply(CardsBaseState combatState, CardInstanceControl card)
            {
                var cardOwner = card.ObtainStats().owner as CombatPlayerControl;
                var cardsInHand = cardOwner.CardsControl().Hand().Cards().Count();
                var qualifies = true;
                
                // Example: with min 2 and max 4, a hand of 3 qualifies, but 1 or 5 does not; with
                // both at -1, every hand size qualifies.
                if (minCards > -1 && cardsInHand < minCards)
                {
                    qualifies = false;
                }
                
                if (maxCards > -1 && cardsInHand > maxCards)
                {
                    qualifies = false;
                }
                
                return qualifies;
            }
        }
    }
}
