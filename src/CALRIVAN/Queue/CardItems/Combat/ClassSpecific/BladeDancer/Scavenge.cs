/*
 * Heals the card's owner by healAmount when at least one TargetKilled modifier is on the queue,
 * regardless of how many kills were recorded.
 */
using CALRIVAN.Queue.CardItems.Combat;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class Scavenge : Item<CombatState>
    {
        public int healAmount;
        
        public override void Process(CombatState state)
        {
            var kills = state.QueueHandler().CardModifiers<TargetKilled>().Count;
            if (kills > 0) {
                CardOwner<CombatPlayerControl>().HealHP(healAmount);
            }
            state.QueueItemCompleted();
        }
    }
}
