/*
 * Turns the number of selected hand cards into a card effect. UpdateModifiers adds an empty
 * constant modifier of the type chosen by transformTo to the card stats. Process counts the cards
 * in the first CardsSelectorModifier on the queue (which SelectHandCards adds), scales the count
 * by the multiplier, rounds it down and writes it into that modifier. Then it completes the item.
 * Process relies on UpdateModifiers having run first with the same transformTo.
 */
#nullable enable
using System;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects;
using CALRIVAN.Effects.Combat;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public class TransformCardSelectionModifier : Item<CombatState>
    {
        private CombatState _state = null!;
        public Effect transformTo;
        /// <summary>
        /// This scales the selected-card count; the product is rounded down.
        /// </summary>
        public float multiplier;
        /// <summary>
        /// UpdateModifiers creates this object and adds it to the stats, and Process later sets its
        /// value.
        /// </summary>
        private CardStatsModifier? _modifier;

        /// <summary>
        /// Compared with the AP variant, Draw is the extra member; it maps to ConstantDrawModifier
        /// in both switches.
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
            Draw = 8,
        }

        public override void Process(CombatState state)
        {
            // First() takes the earliest card selection on the queue and throws if there is none.
            // For example, 3 selected cards with a multiplier of 0.5 gives 1.5, which floors to 1,
            // and an empty selection always gives 0.
            var value = (int) Math.Floor(state.QueueHandler().CardModifiers<CardsSelectorModifier>().First().cards.Count * multiplier);
            // The case chosen must match the modifier type made in UpdateModifiers, or the cast
            // result is null.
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
                case Effect.Draw:
                    (_modifier as ConstantDrawModifier)!.points = value;
                    break;
                default:
                    // Values with no case are rejected, the same as in UpdateModifiers.
                    throw new ArgumentOutOfRangeException();
            }
            state.QueueItemCompleted();
        }

        /// <summary>
        /// This runs before Process so the card's stats already hold the modifier; its value stays
        /// unset until Process runs.
        /// </summary>
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            // Each effect kind creates its matching constant modifier type with its own id.
            switch (transformTo)
            {
                case Effect.Damage:
                    _modifier = new ConstantDamageModifier
                    {
                        id = "transform-hp-to-damage"
                    };
                    break;
                case Effect.Shield:
                    _modifier = new ConstantShieldModifier
                    {
                        id = "transform-hp-to-shield"
                    };
                    break;
                case Effect.Payback:
                    _modifier = new ConstantEffectModifier<PaybackDefinition>
                    {
                        id = "transform-hp-to-payback"
                    };
                    break;
                case Effect.Toxic:
                    _modifier = new ConstantEffectModifier<ToxicDefinition>
                    {
                        id = "transform-hp-to-toxic"
                    };
                    break;
                case Effect.Heal:
                    _modifier = new ConstantHealModifier
                    {
                        id = "transform-hp-to-heal"
                    };
                    break;
                case Effect.GainAP:
                    _modifier = new GainAPModifier
                    {
                        id = "transform-hp-to-gain-ap"
                    };
                    break;
                case Effect.Haste:
                    _modifier = new ConstantHasteModifier
                    {
                        id = "transform-hp-to-haste"
                    };
                    break;
                case Effect.Draw:
                    _modifier = new ConstantDrawModifier
                    {
                        id = "transform-hp-to-draw"
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The modifier added here is the same instance whose value Process later writes.
            stats.AddModifier(_modifier);
            // Walking goes on to the next item only after the modifier is in place.
            walker.Next();
        }
    }
}
