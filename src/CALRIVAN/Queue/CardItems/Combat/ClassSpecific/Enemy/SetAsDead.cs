/*
 * Marks the current player as dead and completes the queue item only after the death animation's
 * callback fires.
 */
using CALRIVAN.Queue.CardItems.Combat;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class SetAsDead : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            state.currentCombatPlayerControl.Model.SetAsDead();
            state.CombatDirector.DeathAnimation(state.currentCombatPlayerControl, () => {
                state.QueueItemCompleted();
            });
        }
    }
}
