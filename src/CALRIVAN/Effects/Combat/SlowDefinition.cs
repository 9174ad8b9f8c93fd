/*
 * Slow effect that takes its points off the owner's AP once, at the next turn start, and then
 * removes itself. Later applications add to the existing effect; for example, 1 plus 2 gives a
 * single deduction of 3.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class SlowDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _hook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            var stunEffect = owner.Model.Effects().FirstOrDefault(effect => effect is SlowDefinition);
            if (stunEffect == null)
            {
                owner.Model.AddEffect(this);

                // Uses the TurnInitHaste id and priority constants for its place in the turn-init
                // queue.
                _hook = new(CombatPlayerControl.TurnInitHasteId, CombatPlayerControl.TurnInitHastePriority, Apply);
                owner.turnInitQueue.AddHook(_hook);
            }
            else
            {
                stunEffect.points += points;
                owner.Model.InvokeStatsChange();
            }

            owner.ObtainView().viewHUD.DisplayNotification("Slow");
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
            _owner.turnInitQueue.RemoveHook(_hook);
        }

        void Apply(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState combatState)
        {
            _owner.Model.AP -= points;

            // Removal happens on the first run regardless of points, so the deduction is applied
            // only once before the queue moves on.
            Remove();
            updateQueue.Next(combatState);
        }
    }
}
