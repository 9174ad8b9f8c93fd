/*
 * Gives the card bonus damage proportional to its owner's missing HP. UpdateModifiers creates the
 * modifier and attaches it to the card's stats. Process later refreshes that same modifier's
 * damage from the owner's HP at resolution time, so Process relies on UpdateModifiers having run
 * first.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class MissingHPDamage : Item<CombatState>
    {
        /// <summary>
        /// Shared between UpdateModifiers and Process. Process writes into the instance
        /// UpdateModifiers created.
        /// </summary>
        private ConstantDamageModifier _modifier;
        public float multiplier;
        
        public override void Process(CombatState state)
        {
            _modifier.damage = CalculateDamage();
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            _modifier = new ConstantDamageModifier() {
                id = "missing-hp-damage",
                damage = CalculateDamage()
            };
            stats.AddModifier(_modifier);
            walker.Next();
        }
        
        /// <summary>
        /// Floor of multiplier times missing HP. With multiplier 0.5, MaxHP 40 and HP 25 the result
        /// is floor(7.5) = 7.
        /// </summary>
        private int CalculateDamage() 
        {
            var owner = CardControl().ObtainStats().owner as CombatPlayerControl;
            var missingHP = owner.Model.MaxHP - owner.Model.HP;
            return (int)Math.Floor(multiplier * missingHP);
        }
    }
}
