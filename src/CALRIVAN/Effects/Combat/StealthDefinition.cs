/*
 * Stealth effect that shows the owner as stealthed, clears any Mark, and ends at the owner's next
 * turn start, switching the stealth view off. Only the first instance is added and hooked. Later
 * applications add no points but still notify, turn the view on and remove Mark.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue.CardItems.Common.Misc;
using Logic.Turn;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class StealthDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _hook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            var stealthEffect = owner.Model.Effects().FirstOrDefault(effect => effect is StealthDefinition);
            if (stealthEffect == null)
            {
                owner.Model.AddEffect(this);

                _hook = new(CombatPlayerControl.TurnInitStealthId, CombatPlayerControl.TurnInitStealthPriority, RemoveHook);
                owner.turnInitQueue.AddHook(_hook);
            }
            
            owner.ObtainView().viewHUD.DisplayNotification("Stealth");
            // This also runs for a repeated application, when this instance is not on the model.
            owner.ObtainView().viewScene.ToggleStealth(true);

            var markEffect = owner.Model.CurrentEffect<MarkDefinition>();
            if (markEffect != null)
            {
                markEffect.Remove();
            }
        }

        public override void Remove()
        {
            _owner.ObtainView().viewScene.ToggleStealth(false);
            _owner.Model.RemoveEffect(this);
            _owner.turnInitQueue.RemoveHook(_hook);
        }

        void RemoveHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue, CombatState payload)
        {
            // Fires at the first turn start after stealth was applied and ends it whatever the
            // points are.
            Remove();
            queue.Next(payload);
        }
    }
}
