/*
 * Gives this card a damage bonus equal to the number of Ammo cards in the attacker's garbage.
 * Process only completes the queue item. The work happens in UpdateModifiers, which adds a fresh
 * modifier each time it runs and then continues the walker.
 */
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class TheLuckyBullet : Item<CombatState>
    {
        private LuckyBulletDamageModifier _currentModifier;

        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            // A new instance replaces the previous one in _currentModifier on every call.
            _currentModifier = new LuckyBulletDamageModifier
            {
                id = "lucky_bullet"
            };
            stats.AddModifier(_currentModifier);
            walker.Next();
        }

        private class LuckyBulletDamageModifier : CardInstanceStats.DamageModifier
        {
            /// <summary>
            /// The count is taken at each Apply, so 3 ammo cards in the garbage turn a current 4
            /// damage into 7.
            /// </summary>
            public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
            {
                int ammoCount = attacker.combatCardsControl.Garbage().Cards()
                    .Count(card => card.ObtainStats().type == CardInstanceStats.CardType.Ammo);
                currentDamage += ammoCount;
                return currentDamage;
            }
        }
    }
}
