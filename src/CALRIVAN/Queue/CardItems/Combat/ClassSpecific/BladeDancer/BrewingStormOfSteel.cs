/*
 * Counts the cards of the selected type in the card owner's discard pile and adds that count as
 * flat bonus damage to the card being resolved; for example, three matching cards give +3 damage.
 */
using System;
using System.Linq;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class BrewingStormOfSteel : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var selectedType = state.CardTypeSelector.selectedType;
            // Only the garbage pile is scanned. A selected type with no matches adds a modifier of
            // 0 damage.
            var count = CardOwner().CardsControl().Garbage().Cards()
                .Count((card) => card.ObtainStats().type == selectedType);
            state.QueueHandler().CardModifiers().Add(new ConstantDamageModifier {
                id = "brewing_storm",
                damage = count
            });
            state.QueueItemCompleted();
        }
    }
}
