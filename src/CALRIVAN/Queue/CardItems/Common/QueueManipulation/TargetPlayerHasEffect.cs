/*
 * Branches the combat card queue on whether one target player currently has the Burn, Mark or
 * Stealth effect named by targetEffect. The target is the card owner when self is set. Otherwise
 * it is the players in the last CombatPlayersModifier, read from the queue handler during
 * processing and from the card's stats during the modifier walk. Process jumps to jumpTarget
 * according to jumpType. UpdateModifiers steers the walker the same way and may add an Ability
 * modifier on a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;

namespace CALRIVAN.Queue.CardItems.Common.QueueManipulation
{
    public class TargetPlayerHasEffect : Item<CombatState>
    {
        public TargetEffect targetEffect;
        public JumpType jumpType;
        public string jumpTarget;
        public bool self = false;
        public bool addAbilityModifier = false;

        /// <summary>
        /// Set in Process because the processing path of HasEffect reads the queue handler through
        /// it.
        /// </summary>
        private Agents.HeistEvents.Combat.CombatState _state;
        public override void Process(CombatState state)
        {
            _state = state;
            // Processing does not allow an empty selection, so a missing or empty player list
            // throws.
            var result = HasEffect(false, true);
            switch (jumpType)
            {
                case JumpType.Skip:
                    if (result)
                    {
                        state.QueueItemSkipTo(jumpTarget);
                    }
                    break;
                case JumpType.Continue:
                    if (!result)
                    {
                        state.QueueItemSkipTo(jumpTarget);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            // The walk allows an empty selection, so no selected player counts as no effect
            // instead of throwing.
            var result = HasEffect(true, false);
            
            if (addAbilityModifier && result)
            {
                stats.AddModifier(new CardInstanceStats.CardStatsModifier {id = "target_has_effect", Ability = true});
            }
            switch (jumpType)
            {
                case JumpType.Skip when result:
                    walker.SkipTo(jumpTarget);
                    break;
                case JumpType.Continue when !result:
                    walker.SkipTo(jumpTarget);
                    break;
                case JumpType.Skip:
                case JumpType.Continue:
                    walker.Next();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool HasEffect(bool allowEmptySelection, bool processing)
        {
            var players = new List<CombatPlayerControl>();
            if (self)
            {
                players.Add(CardOwner() as CombatPlayerControl);
            }
            else
            {
                var modifier = processing ? _state.QueueHandler().CardModifiers<CardInstanceStats.CombatPlayersModifier>().LastOrDefault() : CardStats().ModifiersOfType<CardInstanceStats.CombatPlayersModifier>().LastOrDefault();
                // With no modifier the list is empty, which the checks below treat as false or as
                // an error depending on allowEmptySelection.
                players = modifier != null ? modifier.players : new List<CombatPlayerControl>();
            }
            
            if (allowEmptySelection && players.Count == 0)
            {
                return false;
            }
            
            // Exactly one player is required; two or more selected players throw even when empty
            // selections are allowed.
            if (players.Count != 1)
            {
                throw new Exception("Wrong number of selected players");
            }
            var control = players[0];
            // Each TargetEffect maps to one effect definition, and a null current effect means the
            // player does not have it.
            PlayerStatsModel.EffectDefinition effect = targetEffect switch
            {
                TargetEffect.Burn => control.Model.CurrentEffect<BurnDefinition>(),
                TargetEffect.Mark => control.Model.CurrentEffect<MarkDefinition>(),
                TargetEffect.Stealth => control.Model.CurrentEffect<StealthDefinition>(),
                _ => throw new ArgumentOutOfRangeException()
            };

            return effect != null;
        }
    }
}
