/*
 * Attaches a Hand Cannon effect to the current combat player that adds a damage modifier with
 * value 1 to each Ammo card and costs the owner 1 hit whenever an Ammo card is played. Init
 * registers hooks for modifier refresh on every held card, card insertion, card unequip and cards
 * played. The card-played hook holds up the played-card queue while a hit or death animation runs
 * and continues it from the animation callback, after a short wait if the owner died. Unequipping
 * the effect's own card removes the hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Cards;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    /// <summary>
    /// Gun item whose processing installs the Hand Cannon effect for the current combat player.
    /// </summary>
    public class HandCannon : GunItem
    {
        /// <summary>
        /// Creates the effect for this item's card, adds it to the model, then initialises it with
        /// the combat state it needs later for triggering animations.
        /// </summary>
        public override void Process(CombatState state)
        {
            var effect = new HandCannonDefinition { card = CardControl() };
            state.currentCombatPlayerControl.Model.AddEffect(effect);
            effect.Init(state.currentCombatPlayerControl, state);
            state.QueueItemCompleted();
        }

        /// <summary>
        /// Serializable effect storing its hook handles for removal on unequip, plus the combat
        /// state used to reach the combat director.
        /// </summary>
        [Serializable]
        public class HandCannonDefinition : EffectDefinition
        {
            private UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook _cardPlayedHook;
            private UpdateQueue<CardInstanceControl, object>.UpdateHook _updateHook;

            private UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook
                _insertHook;

            private
                UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook
                _unequipHook;

            private CardInstanceControl _cardPlayed;
            private CombatState _state;

            /// <summary>
            /// Calls the one-argument Init first, then keeps the state and registers the four hooks
            /// on the owner and on its combat card control.
            /// </summary>
            public void Init(CombatPlayerControl owner, CombatState state)
            {
                Init(owner);
                _state = state;
                _cardPlayedHook =
                    new UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook(
                        CombatPlayerControl.CardPlayedHandCannonId,
                        CombatPlayerControl.CardPlayedHandCannonPriority, CardPlayedQueueHook);
                _updateHook =
                    new UpdateQueue<CardInstanceControl, object>.UpdateHook(CardInstanceControl.UpdateModifiersHandCannonId,
                        CardInstanceControl.UpdateModifiersHandCannonPriority, UpdateModifiersQueueHook);
                _insertHook =
                    new UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook(ICardsControl.InsertCardHandCannonId,
                        ICardsControl.InsertCardHandCannonPriority, InsertCardQueueHook);
                _unequipHook =
                    new UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook(ICardsControl.UnequipCardHandCannonId,
                        ICardsControl.UnequipCardHandCannonPriority, UnequipCardQueueHook);
                // Cards already held get the refresh hook now; cards added later get it from
                // InsertCardQueueHook.
                foreach (var cardInstanceControl in owner.combatCardsControl.AllCards())
                {
                    cardInstanceControl.updateModifiersQueue.AddHook(_updateHook);
                }
                owner.cardPlayedQueue.AddHook(_cardPlayedHook);
                owner.combatCardsControl.InsertCardQueue().AddHook(_insertHook);
                owner.combatCardsControl.UnequipCardQueue().AddHook(_unequipHook);
            }

            private void UpdateModifiersQueueHook(CardInstanceControl cardControl,
                UpdateQueue<CardInstanceControl, object> updateQueue, object payload)
            {
                CreateModifier(cardControl);
                updateQueue.Next(payload);
            }

            /// <summary>
            /// A newly inserted card is hooked for future refreshes and gets its damage modifier
            /// immediately.
            /// </summary>
            private
                void InsertCardQueueHook(ICardsControl cardsControl,
                    UpdateQueue<ICardsControl, CardInstanceControl> updateQueue,
                    CardInstanceControl newCard)
            {
                newCard.updateModifiersQueue.AddHook(_updateHook);
                CreateModifier(newCard);
                updateQueue.Next(newCard);
            }

            /// <summary>
            /// Other cards pass straight through; for this effect's own card, all four hooks are
            /// removed before the queue continues.
            /// </summary>
            private
                void UnequipCardQueueHook(ICardsControl cardsControl,
                    UpdateQueue<ICardsControl, CardInstanceControl> updateQueue,
                    CardInstanceControl unequippedCard)
            {
                if (unequippedCard != card)
                {
                    updateQueue.Next(unequippedCard);
                    return;
                }
                _owner.cardPlayedQueue.RemoveHook(_cardPlayedHook);

                // The card control that raised the unequip event is cast to CombatCardsControl to
                // reach its insert and unequip queues and its cards.
                var combatCardsControl = cardsControl as CombatCardsControl;
                combatCardsControl.UnequipCardQueue().RemoveHook(_unequipHook);
                combatCardsControl.InsertCardQueue().RemoveHook(_insertHook);
                foreach (var cardInstanceControl in combatCardsControl.AllCards())
                {
                    cardInstanceControl.updateModifiersQueue.RemoveHook(_updateHook);
                }
                updateQueue.Next(unequippedCard);
            }

            /// <summary>
            /// Gives Ammo cards a ConstantDamageModifier with id "hand_cannon" and damage 1; other
            /// types get nothing.
            /// </summary>
            private void CreateModifier(CardInstanceControl cardInstanceControl)
            {
                CardInstanceStats stats = cardInstanceControl.ObtainStats();
                if (stats.type == CardInstanceStats.CardType.Ammo)
                {
                    var handCannon =
                        new CardInstanceStats.ConstantDamageModifier
                        {
                            id = "hand_cannon",
                            damage = 1
                        };
                    stats.AddModifier(handCannon);
                }
            }

            /// <summary>
            /// For an Ammo card, the owner takes 1 hit and the queue continues only from the
            /// animation callback; any other card is handed on at once.
            /// </summary>
            private
                void CardPlayedQueueHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CardInstanceControl> queue,
                    CardInstanceControl cardPlayed)
            {
                _cardPlayed = cardPlayed;
                if (cardPlayed.ObtainStats().type == CardInstanceStats.CardType.Ammo)
                {
                    // The hit has no source and an amount of 1, and it lands before the timeline
                    // is chosen, so Alive already reflects this hit.
                    owner.TakeHit(null, 1, true, true, false, false, true, false, false);
                    var paybackData = new PlayerAnimationData
                    {
                        player = owner,
                        timeline = owner.Model.Alive ? "Hit" : "Death",
                    };
                    // Continues the played-card queue once the animation reports back, by one of
                    // two paths depending on whether the owner survived.
                    paybackData.AnimationCallbackEvent += animationData =>
                    {
                        if (owner.Model.Alive)
                        {
                            owner.View.viewScene.SetIdleAnimation();
                            queue.Next(cardPlayed);
                        }
                        else
                        {
                            // On death the avatar is hidden and the queue resumes through a
                            // coroutine instead of straight away.
                            owner.HideAvatarAfterDeath();
                            owner.StartCoroutine(DeathWait(queue, cardPlayed));
                        }
                    };
                    _state.CombatDirector.TriggerAnimation(paybackData);
                    // Returning here stops the fall-through Next call, so the card is not passed
                    // on twice.
                    return;
                }
                queue.Next(cardPlayed);
            }

            /// <summary>
            /// Waits half a second of scaled game time, then hands the played card on to the next
            /// hook.
            /// </summary>
            private IEnumerator DeathWait(UpdateQueue<CombatPlayerControl, CardInstanceControl> updateQueue, CardInstanceControl combatState)
            {
                yield return new WaitForSeconds(.5f);
                updateQueue.Next(combatState);
            }
        }
    }
}
