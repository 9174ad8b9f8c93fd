/*
 * Queue item that reads the burn or toxic points on one combatant and turns them into card
 * modifiers while the queue runs. The target is either the card's owner or the single player
 * chosen by the latest players modifier in the queue handler. The points pass through each
 * ModifierTransform and the results join the handler's card modifiers. The item completes only
 * after that, so any throw leaves it incomplete.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue;
using CALRIVAN.Queue.CardItems.Combat.Misc;
using CALRIVAN.Queue.CardItems.Common.QueueManipulation;
using CardInstanceStats = Agents.Common.Cards.CardInstance.CardInstanceStats;
using BurnDefinition = CALRIVAN.Effects.Combat.BurnDefinition;
using ToxicDefinition = CALRIVAN.Effects.Combat.ToxicDefinition;

namespace AlvoNia.HG.Queue.CardItems.Combat.Misc
{
    public class ReadTargetStatusEffect: Item<CombatState>
    {
        public TargetEffect targetEffect;
        public bool self;
        public ModifierTransform[] modifiers;

        public override void Process(CombatState state)
        {
            CombatPlayerControl target;
            if (self)
            {
                target = CardOwner() as CombatPlayerControl;
            }
            else
            {
                // Uses the most recent players modifier; Last throws if there is none, and any
                // selection other than exactly one player throws as well.
                var players = state.QueueHandler()
                    .CardModifiers<CardInstanceStats.CombatPlayersModifier>()
                    .Last().players;
                if (players.Count != 1)
                {
                    throw new Exception("Wrong number of players selected");
                }

                target = players.First();
            }
            
            switch (targetEffect)
            {
                case TargetEffect.Burn:
                    var burn = target.Model.CurrentEffect<BurnDefinition>();
                    // With no burn on the target, no modifiers are added, not even zero-valued
                    // ones.
                    if (burn != null)
                    {
                        ApplyModifiers(state, burn.points);
                    }
                    break;
                case TargetEffect.Toxic:
                    var toxic = target.Model.CurrentEffect<ToxicDefinition>();
                    if (toxic != null)
                    {
                        ApplyModifiers(state, toxic.points);
                    }
                    break;
                // Mark, Stealth and Bleed are recognised but not handled here and throw; unknown
                // values throw ArgumentOutOfRangeException.
                case TargetEffect.Mark:
                case TargetEffect.Stealth:
                case TargetEffect.Bleed:
                    throw new InvalidEnumArgumentException();
                default:
                    throw new ArgumentOutOfRangeException();
            }

            state.QueueItemCompleted();
        }

        private void ApplyModifiers(CombatState state, int points)
        {
            foreach (var modifierTransform in modifiers)
            {
                // These modifiers go straight into the queue handler's list at process time, not
                // through the stats during the modifier walk as in the other items.
                state.QueueHandler().CardModifiers().Add(modifierTransform.Process(points));
            }
        }
    }
}
