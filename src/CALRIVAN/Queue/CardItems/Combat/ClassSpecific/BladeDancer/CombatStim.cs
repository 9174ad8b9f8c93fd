/*
 * Adds a turn-long effect to the current player that costs HP and grants AP on each later card
 * played. Process copies its damage and AP amounts into a new definition, attaches it to the
 * player model and calls Init. Init hooks ApplyCombatStim into the card-played queue and
 * RemoveCombatStim into the turn-end queue. ApplyCombatStim holds the card-played queue until the
 * hit or death animation finishes. RemoveCombatStim unhooks both and removes the effect from the
 * model.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    [System.Serializable]
    public class CombatStimDefinition : PlayerStatsModel.EffectDefinition
    {
        /// <summary>
        /// Default values; CombatStim.Process always overwrites both with its own fields.
        /// </summary>
        public int damagePoints = 2;
        public int apPoints = 1;
        private CombatState _combatState;
        private UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook _applyHook;
        private UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _removeHook;
        /// <summary>
        /// False until the first card-played event after Init, which is let through without any
        /// cost.
        /// </summary>
        private bool _initialized;
        
        public void Init(CombatPlayerControl owner, CombatState combatState)
        {
            Init(owner);
            _combatState = combatState;
            _applyHook = new UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook(
                CombatPlayerControl.CardPlayedCombatStimId,
                CombatPlayerControl.CardPlayedCombatStimPriority, 
                ApplyCombatStim
            );
            _removeHook = new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                CombatPlayerControl.TurnEndCombatStimId,
                CombatPlayerControl.TurnEndCombatStimPriority,
                RemoveCombatStim
            );
            owner.cardPlayedQueue.AddHook(_applyHook);
            owner.turnEndQueue.AddHook(_removeHook);
        }
        
        /// <summary>
        /// After the first pass, each card played deals damagePoints to the owner, plays "Hit" or
        /// "Death", and grants apPoints. Next is not called here but from the animation callback,
        /// so the queue waits for the animation.
        /// </summary>
        private void ApplyCombatStim(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CardInstanceControl> queue, CardInstanceControl payload)
        {
            if (!_initialized) {
                _initialized = true;
                queue.Next(payload);
                return;
            }
            // The owner's liveness is read only after this hit, so the timeline chosen below
            // reflects the damage just taken.
            owner.TakeHit(null, damagePoints, true, true, false, false, false, false, false);
            var animationData = new PlayerAnimationData() {
                player = owner,
                timeline = owner.Model.Alive ? "Hit" : "Death"
            };
            // A living owner returns to idle and the card-played queue continues. A dead owner is
            // hidden and the queue is ended through DeathWait instead of continuing.
            animationData.AnimationCallbackEvent += (animationData) => {
                if (owner.Model.Alive) {
                    owner.View.viewScene.SetIdleAnimation();
                    queue.Next(payload);
                    return;
                }
                owner.HideAvatarAfterDeath();
                owner.StartCoroutine(DeathWait(queue, payload));
            };
            _combatState.CombatDirector.TriggerAnimation(animationData);
            // AP is granted right after the animation is triggered, without waiting for its
            // callback.
            owner.GainAP(apPoints);
        }

        /// <summary>
        /// Removes both hooks and the effect itself at turn end, then continues the turn-end queue.
        /// </summary>
        private void RemoveCombatStim(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue, CombatState payload)
        {
            owner.cardPlayedQueue.RemoveHook(_applyHook);
            owner.turnEndQueue.RemoveHook(_removeHook);
            owner.Model.RemoveEffect(this);
            queue.Next(payload);
        }

        public override void Remove() 
        {
        }
        
        /// <summary>
        /// Waits half a second of scaled game time, then terminates the card-played queue rather
        /// than advancing it.
        /// </summary>
        private System.Collections.IEnumerator DeathWait(UpdateQueue<CombatPlayerControl, CardInstanceControl> queue, CardInstanceControl payload)
        {
            yield return new WaitForSeconds(0.5f);
            queue.Terminate(payload);
        }
    }
    
    public class CombatStim : Item<CombatState>
    {
        public int damagePoints;
        public int apPoints;
        
        public override void Process(CombatState state)
        {
            var def = new CombatStimDefinition() {
                damagePoints = damagePoints,
                apPoints = apPoints
            };
            state.currentCombatPlayerControl.Model.AddEffect(def);
            def.Init(state.currentCombatPlayerControl, state);
            state.QueueItemCompleted();
        }
    }
}
