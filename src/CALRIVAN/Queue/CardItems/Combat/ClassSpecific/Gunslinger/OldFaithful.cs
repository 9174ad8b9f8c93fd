/*
 * Turns a played Old Faithful gun into an effect that makes its owner draw and then discard after
 * ammo plays. It fires when the owner plays an ammo card other than this gun while the game is not
 * over, and one card is drawn. If the hand is then not empty, a hand selector asks for one of the
 * owner's own cards, which is moved to the garbage before the card-played queue resumes. The
 * unequip hook ends the effect only when the unequipped card is this gun.
 */
using System;
using System.Collections.Generic;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Interaction;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger
{
    public class OldFaithful : GunItem
    {
        public override void Process(CombatState state)
        {
            var effect = new OldFaithfulDefinition();
            state.currentCombatPlayerControl.Model.AddEffect(effect);
            // CardControl() is the gun's own card, stored so the effect can recognise it when
            // played or unequipped.
            effect.Init(CardControl(), state.currentCombatPlayerControl, state);
            state.QueueItemCompleted();
        }

        [Serializable]
        public class OldFaithfulDefinition : EffectDefinition
        {
            public UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook _cardPlayedHook;
            private UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook
                _unequipHook;

            private CombatState _state;
            private CardInstanceControl _gunCard;
            /// <summary>
            /// Holds the played card across the draw and selector callbacks, because
            /// HandCardSelectorCallback takes no arguments yet must resume the queue with it.
            /// </summary>
            private CardInstanceControl _cardPlayed;

            public void Init(CardInstanceControl gunCard, CombatPlayerControl owner, CombatState state)
            {
                Init(owner);
                _state = state;
                _gunCard = gunCard;
                _cardPlayedHook =
                    new UpdateQueue<CombatPlayerControl, CardInstanceControl>.
                        UpdateHook(
                            CombatPlayerControl.CardPlayedOldFaithfulId,
                            CombatPlayerControl.CardPlayedOldFaithfulPriority,
                            CardPlayedQueueHook);
                _unequipHook =
                    new UpdateQueue<ICardsControl, CardInstanceControl>.
                        UpdateHook(
                            ICardsControl.UnequipCardOldFaithfulId,
                            ICardsControl.UnequipCardOldFaithfulPriority,
                            UnequipCardQueueHook);
                owner.cardPlayedQueue.AddHook(_cardPlayedHook);
                owner.combatCardsControl.UnequipCardQueue().AddHook(_unequipHook);
            }

            private
                void CardPlayedQueueHook(CombatPlayerControl owner,
                    UpdateQueue<CombatPlayerControl, CardInstanceControl> queue,
                    CardInstanceControl cardPlayed)
            {
                // The effect is skipped for the gun itself, for non-ammo cards and once the game
                // is over, and the queue continues unchanged.
                _cardPlayed = cardPlayed;
                if (cardPlayed == _gunCard ||
                    cardPlayed.ObtainStats().type != CardInstanceStats.CardType.Ammo || _state.CheckGameOver())
                {
                    queue.Next(cardPlayed);
                    return;
                }
                owner.combatCardsControl.EvtDrawCard(null, new Animation.Callback(() =>
                {
                    // Activates effect only if the user has cards to discard from their hand
                    if (owner.combatCardsControl.Hand().CardsCount() == 0)
                    {
                        queue.Next(cardPlayed);
                        return;
                    }
                    // The queue stays paused here and resumes only in HandCardSelectorCallback,
                    // after the selection of size 1 is made.
                    _state.StartHandCardSelector(HandCardSelectorCallback, new HandCardSelector.SelectionSetup
                    {
                        kind = HandCardSelector.Kind.SELF,
                        cardinality = HandCardSelector.Cardinality.COUNT,
                        automatic = false,
                        size = 1,
                        titleTextId = "hand-card-selector__title--old-faithful",
                    });
                }));
            }

            private void UnequipCardQueueHook(ICardsControl cardsControl,
                UpdateQueue<ICardsControl, CardInstanceControl> updateQueue,
                CardInstanceControl unequippedCard)
            {
                // Other cards passing through the owner's unequip queue are forwarded untouched,
                // so only this gun's removal ends the effect.
                if (unequippedCard != _gunCard)
                {
                    updateQueue.Next(unequippedCard);
                    return;
                }
                _owner.cardPlayedQueue.RemoveHook(_cardPlayedHook);
                _owner.combatCardsControl.UnequipCardQueue().RemoveHook(_unequipHook);
                updateQueue.Next(unequippedCard);
            }

            /// <summary>
            /// Every selected card is sent to the garbage with no callback. The state then fires
            /// ExitSelectorToTurn, and the owner's card-played queue resumes with the stored card.
            /// </summary>
            private void HandCardSelectorCallback()
            {
                _state.FinishHandCardSelector(HandCardSelectorCallback, false);
                foreach (var card in _state.HandCardSelector.SelectedCards)
                {
                    _owner.combatCardsControl.EvtMoveCardToGarbage(card, null);
                }
                _state.Fire(CardsBaseState.Trigger.ExitSelectorToTurn);
                _owner.cardPlayedQueue.Next(_cardPlayed);
            }
        }
    }
}
