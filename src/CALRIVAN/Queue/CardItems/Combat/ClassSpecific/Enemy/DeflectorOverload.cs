/*
 * Turns the owner's shield into damage. UpdateModifiers attaches a modifier set to the current
 * shield, which shows the expected damage. Process re-reads the shield into that same modifier and
 * then sets the shield to 0, so the order of those two lines matters.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class DeflectorOverload : Item<CombatState>
    {
        private ConstantDamageModifier _currentModifier;
        
        public override void Process(CombatState state)
        {
            var owner = CardControl().ObtainStats().owner as CombatPlayerControl;
            // Read before zeroing; reversing the two lines would always give 0 damage.
            _currentModifier.damage = owner.Model.Shield;
            owner.Model.Shield = 0;
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            _currentModifier = new ConstantDamageModifier() {
                id = "deflector_overload"
            };
            var owner = CardControl().ObtainStats().owner as CombatPlayerControl;
            _currentModifier.damage = owner.Model.Shield;
            stats.AddModifier(_currentModifier);
            walker.Next();
        }
    }
}
