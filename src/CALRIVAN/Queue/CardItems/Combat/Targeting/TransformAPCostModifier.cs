/*
 * Turns the selected action-point cost into one kind of card effect. UpdateModifiers runs first
 * and adds an empty constant modifier of the type that matches transformTo to the card stats.
 * Later, Process reads the AP cost selector's value, scales it by the multiplier, rounds it down
 * and writes the result into that same modifier object before completing the item. Process relies
 * on UpdateModifiers having run with the same transformTo, because it casts _modifier to the
 * matching type.
 */
#nullable enable
using System;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects;
using CALRIVAN.Effects.Combat;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class TransformAPCostModifier : Item<CombatState>
    {
        private CombatState _state = null!;
        public Effect transformTo;
        /// <summary>
        /// This scales the AP cost; the product is rounded down to an integer.
        /// </summary>
        public float multiplier;
        /// <summary>
        /// This object is shared by the two methods: UpdateModifiers creates it and adds it to the
        /// stats, and Process fills in its value.
        /// </summary>
        private CardStatsModifier? _modifier;

        /// <summary>
        /// Each member matches one modifier type in both switches, so a new member needs a case in
        /// both of them.
        /// </summary>
        public enum Effect
        {
            Damage = 1,
            Shield = 2,
            Payback = 3, 
            Toxic = 4,
            Heal = 5,
            GainAP = 6,
            Haste = 7,
        }

        public override void Process(CombatState state)
        {
            // For example, an AP cost of 5 with a multiplier of 1.5 gives 7.5, which floors to 7;
            // a multiplier of 0 always gives 0.
            var value = (int) Math.Floor(state.APCostSelector.apCostValue * multiplier);
            // Each case writes the value into the field its modifier type exposes: damage, shield,
            // or points.
            switch (transformTo)
            {
                case Effect.Damage:
                    (_modifier as ConstantDamageModifier)!.damage = value;
                    break;
                case Effect.Shield:
                    (_modifier as ConstantShieldModifier)!.shield = value;
                    break;
                case Effect.Payback:
                    (_modifier as ConstantEffectModifier<PaybackDefinition>)!.points = value;
                    break;
                case Effect.Toxic:
                    (_modifier as ConstantEffectModifier<ToxicDefinition>)!.points = value;
                    break;
                case Effect.Heal:
                    (_modifier as ConstantHealModifier)!.points = value;
                    break;
                case Effect.GainAP:
                    (_modifier as GainAPModifier)!.points = value;
                    break;
                case Effect.Haste:
                    (_modifier as ConstantHasteModifier)!.points = value;
                    break;
                default:
                    // An enum value with no case is rejected here, and also in UpdateModifiers.
                    throw new ArgumentOutOfRangeException();
            }
            state.QueueItemCompleted();
        }

        /// <summary>
        /// This runs during modifier collection, before the queue processes the item, so the card's
        /// stats hold the modifier, with its value not yet set, from this point on.
        /// </summary>
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            switch (transformTo)
            {
                case Effect.Damage:
                    _modifier = new ConstantDamageModifier
                    {
                        id = "transform-ap-to-damage"
                    };
                    break;
                case Effect.Shield:
                    _modifier = new ConstantShieldModifier
                    {
                        id = "transform-ap-to-shield"
                    };
                    break;
                case Effect.Payback:
                    _modifier = new ConstantEffectModifier<PaybackDefinition>
                    {
                        id = "transform-ap-to-payback"
                    };
                    break;
                case Effect.Toxic:
                    _modifier = new ConstantEffectModifier<ToxicDefinition>
                    {
                        id = "transform-ap-to-toxic"
                    };
                    break;
                case Effect.Heal:
                    _modifier = new ConstantHealModifier
                    {
                        id = "transform-ap-to-heal"
                    };
                    break;
                case Effect.GainAP:
                    _modifier = new GainAPModifier
                    {
                        id = "transform-ap-to-gain-ap"
                    };
                    break;
                case Effect.Haste:
                    _modifier = new ConstantHasteModifier
                    {
                        id = "transform-ap-to-haste"
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Each call makes a new modifier and replaces _modifier, so Process fills only the
            // most recently added one.
            stats.AddModifier(_modifier);
            // Walking continues to the next item only after the modifier has been added.
            walker.Next();
        }
    }
}
