/*
 * During the queue walk, adds a "card_redirect" modifier carrying this item's from and to card
 * targets to the card's stats. The class overrides only UpdateModifiers.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue.CardItems.Common.Misc
{
    public class RedirectItem : Item
    {
        public class RedirectModifier : CardInstanceStats.CardStatsModifier
        {
            public ICardsControl.CardTarget from;
            public ICardsControl.CardTarget to;
        }
        
        public ICardsControl.CardTarget from;
        public ICardsControl.CardTarget to;

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            stats.AddModifier(new RedirectModifier {id = "card_redirect", from = from, to = to});
            walker.Next();
        }
    }
}
