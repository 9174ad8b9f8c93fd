/*
 * Applies or clears status effects on combat players. Targets come either from the last players
 * modifier on the queue handler or, when self is set, from the card's owner. Each item builds a
 * fresh effect definition per target and calls Init on it with that player. Every item completes
 * synchronously after its loop.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Queue.CardItems.Common.QueueManipulation;
using Stateless;
using System.Collections.Generic;
using System.Linq;

namespace CALRIVAN.Queue.CardItems.Combat.StatusEffect
{
    public class GiveStun : Item<CombatState>
    {
        public override void Process(CombatState state)
        {
            // Each target gets its own one-point, one-turn stun, and its avatar is then reset to
            // the idle animation.
            foreach (var player in state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players)
            {
                var stun = new StunDefinition()
                {
                    points = 1,
                    turns = 1
                };
                stun.Init(player);
                player.ObtainView().viewScene.SetIdleAnimation();
            }

            state.QueueItemCompleted();
        }
    }

    public class GiveStealth : Item<CombatState>
    {
        public bool self;

        public override void Process(CombatState state)
        {
            var players = new List<CombatPlayerControl>();
            // The self flag targets only the card's owner and ignores any players modifier.
            if (self)
            {
                players = new List<CombatPlayerControl>
                    { CardControl().ObtainStats().owner as CombatPlayerControl };
            }
            else
            {
                players = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players;
            }

            foreach (var player in players)
            {
                var stealth = new StealthDefinition()
                {
                    points = 1,
                    turns = 1
                };
                stealth.Init(player);
            }

            state.QueueItemCompleted();
        }
    }

    public class RemoveEffect : Item<CombatState>
    {
        public TargetEffect targetEffect;
        public bool self;

        public override void Process(CombatState state)
        {
            var players = new List<CombatPlayerControl>();
            if (self)
            {
                players.Add(CardOwner() as CombatPlayerControl);
            }
            else
            {
                players = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players;
            }

            // The null-conditional call skips players who do not have the chosen effect. Any
            // target effect outside the five handled ones throws.
            foreach (var player in players)
            {
                switch (targetEffect)
                {
                    case TargetEffect.Burn:
                        player.Model.CurrentEffect<BurnDefinition>()?.Remove();
                        break;
                    case TargetEffect.Mark:
                        player.Model.CurrentEffect<MarkDefinition>()?.Remove();
                        break;
                    case TargetEffect.Stealth:
                        player.Model.CurrentEffect<StealthDefinition>()?.Remove();
                        break;
                    case TargetEffect.Bleed:
                        player.Model.CurrentEffect<BleedDefinition>()?.Remove();
                        break;
                    case TargetEffect.Toxic:
                        player.Model.CurrentEffect<ToxicDefinition>()?.Remove();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            state.QueueItemCompleted();
        }
    }

    public class GiveToxic : Item<CombatState>
    {
        public int points;

        public override void Process(CombatState state)
        {
            var finalValue = points;
            // Each toxic modifier receives the previous result, in the order the handler returns
            // them. Every target then gets the same final value.
            foreach (var modifier in state.QueueHandler().CardModifiers<ConstantEffectModifier<ToxicDefinition>>())
            {
                finalValue = modifier.Apply(finalValue);
            }

            var players = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last()
                .players;
            foreach (var player in players)
            {
                var toxic = new ToxicDefinition()
                {
                    points = finalValue
                };
                toxic.Init(player);
            }

            state.QueueItemCompleted();
        }
    }
}
