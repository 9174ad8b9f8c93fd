/*
 * During the queue walk, attaches a "cost_gun" cost modifier to the card. The modifier holds when
 * the card owner has a Gun card among its equipment. Process does nothing but complete the item.
 */
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Common.Cost
{
    public class CostGun : Item<CombatState>
    {
        public class CostGunModifier : CardInstanceStats.CostModifier
        {
            public override bool Apply(CardsBaseState combatState, CardInstanceControl card)
            {
                // Any equipped Gun satisfies the cost; the cast requires the owner to be a
                // CombatPlayerControl.
                return (card.ObtainStats().owner as CombatPlayerControl)!.CardsControl().Equipment().Cards().Any(a => a.Model.type == CardInstanceStats.CardType.Gun);
            }
        }
        
        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            stats.AddModifier(new CostGunModifier {id = "cost_gun"});
            walker.Next();
        }
    }
}
