/*
 * Payback effect that lasts until the owner's first turn start that follows a turn end. A turn-end
 * hook sets _initialized, and a turn-init hook removes the effect only once that flag is set. As a
 * result, an effect added before a turn start survives that start and ends at the next one.
 * Stacking adds points to the existing effect.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class PaybackDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _applyHook;
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _removeHook;

        public bool _initialized;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            // Only the first Payback on the model registers hooks; later ones add their points to
            // it.
            var stealthEffect = _owner.Model.Effects().FirstOrDefault(effect => effect is PaybackDefinition);

            if (stealthEffect == null)
            {
                _owner.Model.AddEffect(this);

                _applyHook = new(CombatPlayerControl.TurnEndPaybackId, CombatPlayerControl.TurnEndPaybackPriority, Apply);
                _removeHook = new(CombatPlayerControl.TurnInitPaybackId, CombatPlayerControl.TurnInitPaybackPriority, Remove);

                _owner.turnInitQueue.AddHook(_removeHook);
                _owner.turnEndQueue.AddHook(_applyHook);
            }
            else
            {
                stealthEffect.points += points;
                _owner.Model.InvokeStatsChange();
            }

            _owner.ObtainView().viewHUD.DisplayNotification("Payback");
        }

        public void Apply(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState combatState)
        {
            _initialized = true;
            updateQueue.Next(combatState);
        }

        public void Remove(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue, CombatState payload)
        {
            // Example: when the effect is added mid-turn, the turn end sets the flag and the next
            // turn init removes it. While the flag is unset, the effect stays.
            if (_initialized)
            {
                Remove();
            }
            queue.Next(payload);
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
            _owner.turnInitQueue.RemoveHook(_removeHook);
            _owner.turnEndQueue.RemoveHook(_applyHook);
        }
    }
}
