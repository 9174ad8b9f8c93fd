/*
 * Stun effect that stays on the owner until its next turn end, when it removes itself and returns
 * the avatar to its idle animation. Only the first instance is added and hooked; repeated Init
 * calls only show the notification, and points never stack.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class StunDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _removeHook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            var stunEffect = owner.Model.Effects().FirstOrDefault(effect => effect is StunDefinition);
            if (stunEffect == null)
            {
                owner.Model.AddEffect(this);

                _removeHook = new(CombatPlayerControl.TurnEndStunId, CombatPlayerControl.TurnEndStunPriority, RemoveHook);
                owner.turnEndQueue.AddHook(_removeHook);
            }

            owner.ObtainView().viewHUD.DisplayNotification("Stun");
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
            _owner.turnEndQueue.RemoveHook(_removeHook);
            _owner.ObtainView().viewScene.SetIdleAnimation();
        }

        void RemoveHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue, CombatState payload)
        {
            // Runs at turn end, then forwards the payload so the rest of the turn-end queue still
            // runs.
            Remove();
            queue.Next(payload);
        }
    }
}
