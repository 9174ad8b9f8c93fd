/*
 * Queue item that adds a cost condition requiring the card owner's HP to be at least minHP. It
 * only contributes a modifier during the modifier walk and completes immediately when processed.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue;

namespace AlvoNia.HG.Queue.CardItems.Combat.Cost
{
    public class CostMinHP : Item<CombatState>
    {
        public int minHP;

        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            stats.AddModifier(new CostMinHPModifier
            {
                id = "cost-min-ap",
                minHP = minHP
            });
			
            walker.Next();
        }
        
        public class CostMinHPModifier : CardInstanceStats.CostModifier
        {
            public int minHP;

            public override bool Apply(CardsBaseState combatState, CardInstanceControl card)
            {
                var cardOwner = card.ObtainStats().owner as CombatPlayerControl;
                // Inclusive: with minHP 10, an owner at 10 HP qualifies and one at 9 does not.
                return cardOwner.Model.HP >= minHP;
            }
        }
    }
}
