/*
 * Gives the owning card a damage bonus equal to the number of gun cards in the attacker's garbage
 * pile. The bonus is worked out each time damage is calculated, not when the modifier is added.
 * The queue step itself does nothing and completes at once.
 */
using System.Linq;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class FavouriteGun : Item<CombatState>
    {
        private FavouriteGunDamageModifier _currentModifier; 
        
        /// <summary>
        /// Apply adds to the damage it is given. For example, a current damage of 5 with 3 Gun-type
        /// cards in the garbage returns 8, and with no guns it returns the damage unchanged.
        /// </summary>
        private class FavouriteGunDamageModifier : DamageModifier
        {
            public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
            {
                var gunsInGarbage = attacker.combatCardsControl.Garbage().Cards().Count(card =>
                    card.ObtainStats().type == CardInstanceStats.CardType.Gun);
                currentDamage += gunsInGarbage;
                return currentDamage;
            }
        }

        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }

        /// <summary>
        /// Each call adds a new modifier instance with id "favourite_gun" to the stats. It then
        /// advances the walker so the remaining items can add their own modifiers.
        /// </summary>
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats,
            Agents.Common.CardsBaseState state)
        {
            _currentModifier = new FavouriteGunDamageModifier()
            {
                id = "favourite_gun"
            };
            stats.AddModifier(_currentModifier);

            walker.Next();
        }
    }
}
