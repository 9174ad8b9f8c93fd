/*
 * Toxic effect that, at each turn start, damages the owner by its current points, lowers the
 * points by one and removes itself at zero. The turn-init queue advances only from the animation
 * callback, so the hit or death timeline plays out first. A death terminates the queue after a
 * short wait instead of advancing it.
 */
using System;
using System.Collections;
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Effects.Combat
{
    [Serializable]
    public class ToxicDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _hook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            var toxicEffect = owner.Model.Effects().FirstOrDefault(effect => effect is ToxicDefinition);
            if (toxicEffect == null)
            {
                owner.Model.AddEffect(this);

                _hook = new(CombatPlayerControl.TurnInitPoisonId, CombatPlayerControl.TurnInitPoisonPriority, Apply);
                owner.turnInitQueue.AddHook(_hook);
            }
            else
            {
                // Stacks onto the existing effect, raising the damage of its next tick.
                toxicEffect.points += points;
                owner.Model.InvokeStatsChange();
            }

            owner.ObtainView().viewHUD.DisplayNotification("Toxic");
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
            _owner.turnInitQueue.RemoveHook(_hook);
        }

        void Apply(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState combatState)
        {
            owner.TakeHit(null,  points, true, true, false, false, true, false, false);

            // Example: 3 points deals 3, then 2, then 1 over three turn starts, and the effect is
            // removed after the last tick.
            points--;
            if (points < 1)
            {
                Remove();
            }

            // The timeline is chosen after the hit, so a lethal tick plays Death.
            var data = new PlayerAnimationData()
            {
                player = owner,
                timeline = owner.Model.Alive ? "Hit" : "Death",
            };

            data.AnimationCallbackEvent += (PlayerAnimationData animationData) =>
            {
                if (owner.Model.Alive)
                {
                    owner.View.viewScene.SetIdleAnimation();
                    updateQueue.Next(combatState);
                }
                else
                {
                    owner.HideAvatarAfterDeath();
                    owner.StartCoroutine(DeathWait(updateQueue, combatState));
                }
            };
            combatState.CombatDirector.TriggerAnimation(data);
        }

        IEnumerator DeathWait(UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState combatState)
        {
            // Waits half a second after the avatar is hidden, then calls Terminate instead of
            // Next.
            yield return new WaitForSeconds(0.5f);
            updateQueue.Terminate(combatState);
        }
    }
}
