/*
 * Adds damage against each target equal to one third of the cards in that target's discard pile,
 * rounded down. It is evaluated when damage is applied, so it uses the pile size at that moment.
 */
using System;
using System.Collections.Generic;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class SuckerPunch : Item<CombatState>
    {
        private SuckerPunchModifier _currentModifier;
        
        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            _currentModifier = new SuckerPunchModifier() {
                id = "sucker_punch"
            };
            stats.AddModifier(_currentModifier);
            walker.Next();
        }
        
        public class SuckerPunchModifier : DamageModifier
        {
            public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
            {
                if (target == null) {
                    return currentDamage;
                }
                // Example: 7 discarded cards give floor(7 / 3) = 2 extra damage, and 2 cards give
                // 0.
                var add = (int)Math.Floor(target.CardsControl().Garbage().CardsCount() / 3d);
                return currentDamage + (target != null ? add : 0);
            }
        }
    }
}
