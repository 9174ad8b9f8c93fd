/*
 * Adds flat damage equal to half the number of cards the owner has played this turn, rounded down;
 * five cards played give +2, one card gives 0.
 */
using System;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class FanOfKnives : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            var cardsPlayed = CardOwner().CardsControl().CardsPlayedThisTurn().Count;
            // Dividing by 2f and flooring yields the rounded-down half for any non-negative count.
            var damage = (int)Math.Floor(cardsPlayed / 2f);
            state.QueueHandler().CardModifiers().Add(new ConstantDamageModifier {
                id = "fan_of_knives",
                damage = damage
            });
            state.QueueItemCompleted();
        }
    }
}
