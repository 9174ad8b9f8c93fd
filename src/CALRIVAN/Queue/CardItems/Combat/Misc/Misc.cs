/*
 * Holds general-purpose combat queue items. Most of them take their targets from the last modifier
 * of a given type on the queue handler, act on cards or players, and then call QueueItemCompleted.
 * Items whose work is animated keep the state and a counter, and complete only when the last
 * animation callback arrives. A few items only contribute card-stat modifiers during the modifier
 * walk, and their Process completes at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Cards;
using CALRIVAN.Effects.Combat;
using Cards;
using UnityEngine;
using Random = UnityEngine.Random;
using static Agents.Common.ICardsControl;

namespace CALRIVAN.Queue.CardItems.Combat.Misc
{
    /// <summary>
    /// A step with no effect that completes immediately, keeping the queue moving.
    /// </summary>
    public class PlaceholderItem : Item
    {
        public override void Process(Agents.Common.CardsBaseState state)
        {
            state.QueueItemCompleted();
        }
    }

    public class ShuffleCardsTarget : Item
    {
        public CardTarget target;

        /// <summary>
        /// Shuffles the chosen pile of the card's owner. A target outside the five handled piles
        /// throws before the item completes.
        /// </summary>
        public override void Process(Agents.Common.CardsBaseState state)
        {
            var owner = CardControl().ObtainStats().owner;

            switch (target)
            {
                case CardTarget.Deck:
                    owner.CardsControl().Deck().Shuffle();
                    break;
                case CardTarget.Hand:
                    owner.CardsControl().Hand().Shuffle();
                    break;
                case CardTarget.Garbage:
                    owner.CardsControl().Garbage().Shuffle();
                    break;
                case CardTarget.Grave:
                    owner.CardsControl().Grave().Shuffle();
                    break;
                case CardTarget.Equipment:
                    owner.CardsControl().Equipment().Shuffle();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            state.QueueItemCompleted();
        }
    }

    public class RandomNumberItem : Item
    {
        /// <summary>
        /// Passed to Unity's integer Random.Range, whose upper bound is excluded. For example, 1
        /// and 4 give 1, 2 or 3.
        /// </summary>
        public int minInclusive;
        public int maxExclusive;
        public ModifierTransform[] modifiers;

        public override void Process(Agents.Common.CardsBaseState state)
        {
            state.QueueItemCompleted();
        }

        /// <summary>
        /// One number is rolled per walk and fed to every transform. A roll of 4 can therefore give
        /// both 4 damage and 2 shield, if the multipliers are 1 and 0.5.
        /// </summary>
        public override void UpdateModifiers(QueueWalker walker,
            CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            var randomNumber = Random.Range(minInclusive, maxExclusive);
            foreach (var modifier in modifiers)
            {
                stats.AddModifier(modifier.Process(randomNumber));
            }
            
            walker.Next();
        }
    }
    
    [Serializable]
    public class ModifierTransform
    {
        /// <summary>
        /// The members start at 1, so an unassigned field left at 0 matches no case, and Process
        /// throws on it.
        /// </summary>
        public enum Effect
        {
            Damage = 1,
            Shield,
            Payback,
            Toxic,
            Heal,
            GainAP,
            Haste,
            Draw,
            APCost,
        }

        public Effect transformTo;
        public float multiplier;

        public CardStatsModifier Process(int number)
        {
            // Math.Floor rounds down, including for negative values. For example, 5 × 0.5 = 2.5
            // gives 2, while -3 × 0.5 = -1.5 gives -2.
            var result = (int)Math.Floor(number * multiplier);
            switch (transformTo)
            {
                case Effect.Damage:
                    return new ConstantDamageModifier()
                    {
                        damage = result,
                    };
                case Effect.Shield:
                    return new ConstantShieldModifier()
                    {
                        shield = result,
                    };
                case Effect.Payback:
                    return new ConstantEffectModifier<PaybackDefinition>()
                    {
                        points = result,
                    };
                case Effect.Toxic:
                    return new ConstantEffectModifier<ToxicDefinition>()
                    {
                        points = result,
                    };
                case Effect.Heal:
                    return new ConstantHealModifier()
                    {
                        points = result,
                    };
                case Effect.GainAP:
                    return new GainAPModifier()
                    {
                        points = result,
                    };
                case Effect.Haste:
                    return new ConstantHasteModifier()
                    {
                        points = result
                    };
                case Effect.Draw:
                    return new ConstantDrawModifier()
                    {
                        points = result
                    };
                case Effect.APCost:
                    return new ConstantAPModifier()
                    {
                        AP = result
                    };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Moves the cards picked by the last card selector to the hand, the garbage or the deck. The
    /// item completes only after every move animation has called Discarded.
    /// </summary>
    public class MoveCardSelectionToTarget : Item<CombatState>
    {
        public CardTarget target;
        private CombatState _state;
        private int _processed;

        public override void Process(CombatState state)
        {
            var selectorsModifier = state.QueueHandler().CardModifiers<CardsSelectorModifier>().Last();
            // The pending count is set before any move starts, so Discarded counts down correctly
            // even if a callback fires during the loop.
            _processed = selectorsModifier.cards.Count;
            _state = state;
            // An empty selection would produce no callbacks, so the item completes immediately.
            if (_processed == 0)
            {
                _state.QueueItemCompleted();
                return;
            }
            
            var ownerControl = CardOwner<CombatPlayerControl>();
            // Selected cards are counted toward the discard achievement only if the first selected
            // card belongs to this card's owner and that owner's character matches
            // Constants.AlexCharacterId. The running total lives on the combat state, so it
            // accumulates across cards.
            if ((selectorsModifier.cards.Count > 0 ? selectorsModifier.cards.First().Model.owner as CombatPlayerControl : null) == ownerControl)
            {
                if (ownerControl.characterDef.character != null &&
                    ownerControl.characterDef.character.characterId == Constants.AlexCharacterId)
                {
                    _state.trackingDiscardedCards += selectorsModifier.cards.Count;
                    if (_state.trackingDiscardedCards >= Constants.SteamAchievementPureMadnessCardCount)
                    {
                        ownerControl.TrackAchievement("pure_madness", true);
                    }
                }
            }
            
            foreach (var card in selectorsModifier.cards)
            {
                // Each card is moved through its own owner's card control, which can differ from
                // the playing card's owner.
                var owner = card.Model.owner as CombatPlayerControl;
                switch (target)
                {
                    case CardTarget.Hand:
                        owner.CardsControl().EvtMoveCardToHand(card, new Animation.Callback(new Animation.Callback.CallbackEvent(Discarded)));
                        break;
                    case CardTarget.Garbage:
                        owner.CardsControl().EvtMoveCardToGarbage(card, new Animation.Callback(new Animation.Callback.CallbackEvent(Discarded)));
                        break;
                    case CardTarget.Deck:
                        owner.CardsControl().EvtMoveCardToDeck(card, new Animation.Callback(new Animation.Callback.CallbackEvent(Discarded)));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Completes on the callback that brings the pending count to zero. With two selected
        /// cards, the second callback completes the item.
        /// </summary>
        public void Discarded()
        {
            _processed--;
            if (_processed == 0)
            {
                _state.QueueItemCompleted();
            }
        }
    }

    public class MoveTargetPlayerCardsToGarbage : Item<CombatState>
    {
        public enum Mode
        {
            Random = 1,
            MaxAP,
            MinAP,
        }

        public int count;
        public Mode mode;

        /// <summary>
        /// Works through every player in the last players modifier. Each player discards up to
        /// count cards, capped by their current hand size. A hand of 2 with a count of 3 discards
        /// 2.
        /// </summary>
        public override void Process(CombatState state)
        {
            var players = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last()
                .players;
            foreach (var player in players)
            {
                var control = player.combatCardsControl;
                var discardCount = Mathf.Min(control.Hand().CardsCount(), count);
                for (var j = 0; j < discardCount; j++)
                {
                    CardInstanceControl cardInstanceControl;
                    switch (mode)
                    {
                        case Mode.Random:
                            // Random mode picks a hand index from 0 up to, but not including, the
                            // current hand size.
                            var randomChild = Random.Range(0, control.Hand().CardsCount());
                            cardInstanceControl = control.Hand().Cards()[randomChild]
                                .GetComponent<CardInstanceControl>();
                            break;
                        case Mode.MaxAP:
                            // OrderBy is stable, so with tied AP costs MaxAP takes the last of the
                            // tied cards in hand order and MinAP takes the first.
                            cardInstanceControl = control.Hand().Cards()
                                .OrderBy(sortCard => sortCard.ObtainStats().APCost())
                                .Last();
                            break;
                        case Mode.MinAP:
                            cardInstanceControl = control.Hand().Cards()
                                .OrderBy(sortCard => sortCard.ObtainStats().APCost())
                                .First();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    
                    // No callback is passed, so the item completes without waiting for these move
                    // animations.
                    control.EvtMoveCardToGarbage(cardInstanceControl, null);
                }
            }

            state.QueueItemCompleted();
        }
    }

    public class PayAP : Item<CombatState>
    {
        private CombatState _state;

        /// <summary>
        /// Works out the card's final AP cost, charges it to the current player, and lets bleed
        /// react to the payment. If bleed triggers, completion is deferred until the hit or death
        /// animation ends.
        /// </summary>
        public override void Process(CombatState state)
        {
            _state = state;
            var costAP = CardStats().costAP;
            // Every AP modifier is applied in turn to the running cost. The result is then clamped
            // at zero, so a cost of 2 with a -3 modifier is paid as 0.
            foreach (var modifier in _state.QueueHandler().CardModifiers<APModifier>())
            {
                costAP = modifier.Apply(costAP);
            }

            var finalCost = Math.Max(0, costAP);
            var currentPlayer = state.currentCombatPlayerControl;
            
            if (currentPlayer.characterDef.character != null &&
                currentPlayer.characterDef.character.characterId == Constants.AlexCharacterId)
            {
                // Zero-cost plays are counted on the combat state for the matching character, and
                // the achievement is triggered once the count reaches its threshold.
                if (finalCost == 0)
                {
                    state.trackingZeroCostCards++;
                    if (state.trackingZeroCostCards >= Constants.SteamAchievementCountZeroCardCount)
                    {
                        currentPlayer.TrackAchievement("count_zero", true);
                    }
                }
            }
            
            currentPlayer.PayAP(finalCost);
            
            var bleedEffect = currentPlayer.Model.CurrentEffect<BleedDefinition>();
            // Bleed reacts only when AP was actually paid. The timeline is chosen after bleed is
            // applied, so a fatal bleed plays "Death".
            if (bleedEffect != null && finalCost > 0)
            {
                bleedEffect.Apply(finalCost);
                var animationData = new PlayerAnimationData
                {
                    player = currentPlayer,
                    timeline = currentPlayer.Model.Alive ? "Hit" : "Death"
                };
                animationData.AnimationCallbackEvent += (data) =>
                {
                    if (currentPlayer.Model.Alive)
                    {
                        currentPlayer.View.viewScene.SetIdleAnimation();
                    }
                    else
                    {
                        currentPlayer.HideAvatarAfterDeath();
                    }
                    _state.QueueItemCompleted();
                };
                state.CombatDirector.TriggerAnimation(animationData);
                // The return stops the item from completing twice, since the animation callback
                // completes it instead.
                return;
            }

            state.QueueItemCompleted();
        }
    }
}
