/*
 * Queue item that adds one fixed-value stat modifier to a card during the modifier walk, choosing
 * its kind from type; Process has no runtime work and completes immediately.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Queue;
using CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy;
using CALRIVAN.Effects.Combat;
using CardInstanceStats = Agents.Common.Cards.CardInstance.CardInstanceStats;

namespace AlvoNia.HG.Queue.CardItems.Combat.Misc
{
    public class AddConstantModifier : Item
    {
        /// <summary>
        /// Every modifier this item creates shares this id, whatever its type.
        /// </summary>
        private static string ModifierId = "constant_modifier";
        public AddModifierCardCount.ModifierType type;
        /// <summary>
        /// Stored as a float but cast to int for every kind, which truncates toward zero: 2.9
        /// becomes 2 and -1.5 becomes -1.
        /// </summary>
        public float constant;

        public override void Process(CardsBaseState state)
        {
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            // Damage, Draw, APCost and Toxic each map to their own constant modifier. Any other
            // ModifierType value throws ArgumentOutOfRangeException, so each new enum member needs
            // a case here.
            CardInstanceStats.CardStatsModifier modifier = type switch
            {
                AddModifierCardCount.ModifierType.Damage => new CardInstanceStats.ConstantDamageModifier
                {
                    id = ModifierId,
                    damage = (int)constant,
                },
                AddModifierCardCount.ModifierType.Draw => new CardInstanceStats.ConstantDrawModifier
                {
                    id = ModifierId,
                    points = (int)constant,
                },
                AddModifierCardCount.ModifierType.APCost => new CardInstanceStats.ConstantAPModifier
                {
                    id = ModifierId,
                    AP = (int)constant,
                },
                AddModifierCardCount.ModifierType.Toxic => new CardInstanceStats.ConstantEffectModifier<ToxicDefinition>()
                {
                    id = ModifierId,
                    points = (int)constant,
                },
                _ => throw new ArgumentOutOfRangeException()
            };

            stats.AddModifier(modifier);
            walker.Next();
        }
    }
}
