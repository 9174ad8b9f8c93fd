/*
 * During the queue walk, attaches a "cost_stealth" cost modifier to the card. The modifier holds
 * when the card owner currently has a Stealth effect. Process does nothing but complete the item.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;

namespace CALRIVAN.Queue.CardItems.Common.Cost
{
    public class CostStealth : Item<CombatState>
    {
        public class CostStealthModifier : CardInstanceStats.CostModifier
        {
            public override bool Apply(CardsBaseState combatState, CardInstanceControl card)
            {
                // A non-null current StealthDefinition satisfies the cost; the cast requires a
                // CombatPlayerControl owner.
                return (card.ObtainStats().owner as CombatPlayerControl)!.Model.CurrentEffect<StealthDefinition>() != null;
            }
        }
        
        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            stats.AddModifier(new CostStealthModifier {id = "cost_stealth"});
            walker.Next();
        }
    }
}
