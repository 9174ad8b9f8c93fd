/*
 * Haste effect that grants extra AP once, at the owner's next turn start. Repeated applications
 * stack their points onto the Haste already on the model instead of adding a second one, so a
 * single hook fires with the summed total.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Cards;
using Logic.Turn;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class HasteDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _hook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            var hasteEffect = _owner.Model.Effects().FirstOrDefault(effect => effect is HasteDefinition);
            if (hasteEffect == null)
            {
                _owner.Model.AddEffect(this);

                _hook = new(CombatPlayerControl.TurnInitHasteId, CombatPlayerControl.TurnInitHastePriority, Apply);
                _owner.turnInitQueue.AddHook(_hook);
            }
            else
            {
                // Example: an existing Haste of 2 plus a new one of 3 becomes 5; this new instance
                // is never added or hooked.
                hasteEffect.points += points;
                _owner.Model.InvokeStatsChange();
            }

            _owner.ObtainView().viewHUD.DisplayNotification("Haste");
        }

        void Apply(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState combatState)
        {
            _owner.Model.AP += points;

            if (_owner.characterDef.character != null)
            {
                if (_owner.characterDef.character.characterId == Constants.AlexCharacterId)
                {
                    // For the character matching AlexCharacterId, AP gained through Haste is
                    // summed, and the achievement is reported once the running total reaches the
                    // limit.
                    combatState.trackingAPGain += points;
                    if (combatState.trackingAPGain >= Constants.SteamAchievementNeonLotusAPLimit)
                    {
                        _owner.TrackAchievement("neon_lotus", true);
                    }
                }
            }

            // The effect removes itself after one application, so the bonus covers a single turn
            // start.
            Remove();
            updateQueue.Next(combatState);
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
            _owner.turnInitQueue.RemoveHook(_hook);
        }
    }
}
