/*
 * Adds flat damage equal to half the owner's missing HP, rounded down, whenever the card's
 * modifiers are recalculated. For example, MaxHP 30 and HP 21 give floor(4.5) = 4.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class SelfDestruction : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            // All of this card's effect comes from UpdateModifiers, so resolving it only completes
            // the item.
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            var owner = stats.owner as CombatPlayerControl;
            var selfDamage = (int)Math.Floor((owner.Model.MaxHP - owner.Model.HP) / 2f);
            var modifier = new ConstantDamageModifier() {
                id = "self-destruct",
                damage = selfDamage
            };
            stats.AddModifier(modifier);
            walker.Next();
        }
    }
}
