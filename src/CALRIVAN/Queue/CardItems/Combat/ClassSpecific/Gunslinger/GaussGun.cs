/*
 * Attaches a Gauss Gun effect to the current combat player that zeroes the AP value of its Ammo
 * cards until an Ammo card has been played this turn. The effect registers hooks on five queues:
 * turn start, card played, each card's modifier refresh, card insertion and card unequip. The
 * card-played hook sets a shared flag, the turn-start hook clears it, and the modifier attached to
 * every Ammo card reads that flag each time its AP is applied. Unequipping the card that carries
 * this effect removes the hooks again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    /// <summary>
    /// Gun item whose processing installs the Gauss Gun effect for the player whose turn is being
    /// resolved.
    /// </summary>
    public class GaussGun : GunItem
    {
        /// <summary>
        /// Binds a new effect to this item's card, adds it to the player model, registers its
        /// hooks, then reports the queue item as finished so combat can move on.
        /// </summary>
        public override void Process(Agents.HeistEvents.Combat.CombatState state)
        {
            var effect = new GaussGunDefinition { card = CardControl() };
            state.currentCombatPlayerControl.Model.AddEffect(effect);
            // Init runs after AddEffect, so hooks go live only once the effect belongs to the
            // model.
            effect.Init(state.currentCombatPlayerControl);
            state.QueueItemCompleted();
        }

        /// <summary>
        /// Serializable effect whose fields hold the hook handles needed to unregister later and
        /// the per-turn ammo flag the AP modifiers read.
        /// </summary>
        [Serializable]
        public class GaussGunDefinition : Agents.Common.PlayerStatsModel.EffectDefinition
        {
            /// <summary>
            /// Hook handles are stored so the same instances can be passed to RemoveHook when the
            /// card is unequipped.
            /// </summary>
            private UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, CardInstanceControl>.UpdateHook
                _cardPlayedHook;

            private
                UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, Agents.HeistEvents.Combat.CombatState>
                    .UpdateHook
                _turnInitHook;

            private UpdateQueue<CardInstanceControl, object>.UpdateHook _updateHook;

            private
                UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook
                _insertHook;

            private
                UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook
                _unequipHook;

            /// <summary>
            /// Set by the card-played hook when an Ammo card is played and cleared at each turn
            /// start; GaussGunAPModifier reads it live on every Apply.
            /// </summary>
            public bool playedAmmoThisTurn;

            /// <summary>
            /// Builds the five hooks, each with its own id and priority, and registers them on the
            /// owner's queues; cards already held get the modifier-refresh hook here, and later
            /// cards get it through the insert hook.
            /// </summary>
            public void Init(Agents.HeistEvents.Combat.Players.CombatPlayerControl owner)
            {
                base.Init(owner);
                _cardPlayedHook =
                    new UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, CardInstanceControl>.
                        UpdateHook(
                            Agents.HeistEvents.Combat.Players.CombatPlayerControl.CardPlayedHandCannonId,
                            Agents.HeistEvents.Combat.Players.CombatPlayerControl.CardPlayedHandCannonPriority,
                            CardPlayedQueueHook);
                _turnInitHook =
                    new UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, Agents.HeistEvents.Combat.CombatState>.
                        UpdateHook(
                            Agents.HeistEvents.Combat.Players.CombatPlayerControl.TurnIniGaussGunId,
                            Agents.HeistEvents.Combat.Players.CombatPlayerControl.TurnIniGaussGunPriority,
                            TurnInitQueueHook);
                _updateHook =
                    new UpdateQueue<CardInstanceControl, object>.
                        UpdateHook(
                            CardInstanceControl.UpdateModifiersGaussGunId,
                            CardInstanceControl.UpdateModifiersGaussGunPriority,
                            UpdateModifiersQueueHook);
                _insertHook =
                    new UpdateQueue<ICardsControl, CardInstanceControl>.
                        UpdateHook(
                            ICardsControl.InsertCardGaussGunId,
                            ICardsControl.InsertCardGaussGunPriority,
                            InsertCardQueueHook);
                _unequipHook =
                    new UpdateQueue<ICardsControl, CardInstanceControl>.
                        UpdateHook(
                            ICardsControl.UnequipCardGaussGunId,
                            ICardsControl.UnequipCardGaussGunPriority,
                            UnequipCardQueueHook);
                foreach (var cardInstanceControl in owner.CardsControl().AllCards())
                {
                    cardInstanceControl.updateModifiersQueue.AddHook(_updateHook);
                }

                owner.turnInitQueue.AddHook(_turnInitHook);
                owner.cardPlayedQueue.AddHook(_cardPlayedHook);
                owner.combatCardsControl.InsertCardQueue().AddHook(_insertHook);
                owner.combatCardsControl.UnequipCardQueue().AddHook(_unequipHook);
            }

            /// <summary>
            /// Only reacts when the unequipped card is this effect's own card; any other card is
            /// passed straight on to the next hook.
            /// </summary>
            private void UnequipCardQueueHook(ICardsControl cardsControl,
                UpdateQueue<ICardsControl, CardInstanceControl> updateQueue,
                CardInstanceControl unequippedCard)
            {
                if (unequippedCard != card)
                {
                    updateQueue.Next(unequippedCard);
                    return;
                }
                // Every card currently held loses the modifier-refresh hook before the owner-level
                // and card-control hooks are removed.
                foreach (var cardInstanceControl in _owner.CardsControl().AllCards())
                {
                    cardInstanceControl.updateModifiersQueue.RemoveHook(_updateHook);
                }
                _owner.turnInitQueue.RemoveHook(_turnInitHook);
                _owner.cardPlayedQueue.RemoveHook(_cardPlayedHook);
                _owner.combatCardsControl.InsertCardQueue().RemoveHook(_insertHook);
                _owner.combatCardsControl.UnequipCardQueue().RemoveHook(_unequipHook);
                _owner.combatCardsControl.UnequipCardQueue().RemoveHook(_unequipHook);
                // The queue is continued in both branches so later unequip hooks still run.
                updateQueue.Next(unequippedCard);
            }

            /// <summary>
            /// Marks the turn as having had an Ammo card played; non-Ammo cards leave the flag as
            /// it is, and the card is always handed on.
            /// </summary>
            private
                void CardPlayedQueueHook(Agents.HeistEvents.Combat.Players.CombatPlayerControl owner,
                    UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, CardInstanceControl> queue,
                    CardInstanceControl cardPlayed)
            {
                if (cardPlayed.ObtainStats().type == CardInstanceStats.CardType.Ammo)
                {
                    playedAmmoThisTurn = true;
                }
                queue.Next(cardPlayed);
            }

            /// <summary>
            /// Resets the flag at each turn start, so Ammo AP stays at 0 until the first Ammo card
            /// of the new turn is played.
            /// </summary>
            private
                void TurnInitQueueHook(Agents.HeistEvents.Combat.Players.CombatPlayerControl owner,
                    UpdateQueue<Agents.HeistEvents.Combat.Players.CombatPlayerControl, Agents.HeistEvents.Combat.CombatState> queue,
                    Agents.HeistEvents.Combat.CombatState payload
                )
            {
                playedAmmoThisTurn = false;
                queue.Next(payload);
            }

            /// <summary>
            /// Runs whenever a card refreshes its modifiers and re-attaches the Gauss Gun modifier
            /// if the card is Ammo.
            /// </summary>
            private
                void UpdateModifiersQueueHook(CardInstanceControl cardControl,
                    UpdateQueue<CardInstanceControl, object> updateQueue,
                    object payload)
            {
                CreateModifier(cardControl);
                updateQueue.Next(payload);
            }

            /// <summary>
            /// A card inserted after Init is not in the set hooked during Init, so it gets the
            /// refresh hook and its modifier here.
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
            /// Only Ammo cards receive the modifier; other card types are left untouched.
            /// </summary>
            private void CreateModifier(CardInstanceControl cardInstanceControl)
            {
                CardInstanceStats cardInstanceStats = cardInstanceControl.ObtainStats();
                if (cardInstanceStats.type == CardInstanceStats.CardType.Ammo)
                {
                    // The modifier holds a reference to this definition rather than a copy of the
                    // flag, so its result follows later changes to playedAmmoThisTurn.
                    GaussGunAPModifier gaussGunAPModifier = new GaussGunAPModifier
                    {
                        id = "gauss_gun",
                        gaussGun = this
                    };
                    cardInstanceStats.AddModifier(gaussGunAPModifier);
                }
            }

            /// <summary>
            /// AP modifier that either passes the incoming AP through unchanged or replaces it with
            /// 0.
            /// </summary>
            private class GaussGunAPModifier : CardInstanceStats.APModifier
            {
                public GaussGunDefinition gaussGun;

                /// <summary>
                /// Example: with currentAP 3, it returns 0 before any Ammo card is played this turn
                /// and 3 once one has been played.
                /// </summary>
                public override int Apply(int currentAP)
                {
                    if (!gaussGun.playedAmmoThisTurn)
                    {
                        return 0;
                    }
                    return currentAP;
                }
            }
        }
    }
}
