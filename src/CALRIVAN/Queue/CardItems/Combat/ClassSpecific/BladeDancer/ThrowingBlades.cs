/*
 * Completes its queue slot at once without changing combat state, so the queue moves on to the
 * next item.
 */
using Agents.HeistEvents.Combat;
using CALRIVAN.Queue.CardItems.Combat.Basic;

using Cards;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer {
    public class ThrowingBlades : Item<CombatState> {
        public override void Process(CombatState state) {
            state.QueueItemCompleted();
        }
    }
}
