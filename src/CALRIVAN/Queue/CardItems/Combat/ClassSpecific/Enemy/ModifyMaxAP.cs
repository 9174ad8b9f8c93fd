/*
 * Adds modifier to the current player's maximum AP; a negative value lowers it.
 */
using CALRIVAN.Queue.CardItems.Combat;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class ModifyMaxAP : Item<CombatState>
    {
        public int modifier;
        
        public override void Process(CombatState state)
        {
            state.currentCombatPlayerControl.Model.MaxAP += modifier;
            state.QueueItemCompleted();
        }
    }
}
