/*
 * Card queue item that rolls damage in [damageMinInclusive, damageMaxExclusive) and adds it as a
 * constant damage modifier for later damage items to use. Rolls come from a shuffled bag per card
 * id: each value in the range comes out once before any repeats, and a new bag never opens with
 * the value the last one ended on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using Logic;
using Random = UnityEngine.Random;

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    public class RandomDamage : Item<CombatState> {
        /// <summary>
        /// Shuffle-bag generator. It hands out a permuted run of the range, then reshuffles.
        /// </summary>
        private class PseudorandomClass {
            public List<int> values;
            /// <summary>
            /// Starts at -1 so the first NextValue lands on index 0 and builds the first bag.
            /// </summary>
            public int index = -1;
            public int minInclusive;
            public int maxExclusive;

            public int NextValue() {
                int count = Count();

                // Wraps around the bag size. Example: range 2..5 gives a size of 3, so the indexes
                // go 0,1,2,0, and each 0 builds a fresh bag. A size of 0 makes the modulo divide
                // by zero and throw.
                index = (index + 1) % count;

                if (index == 0) {
                    GenerateValues();
                }

                return values[index];
            }

            private void GenerateValues() {
                // Remembers the last value handed out from the previous bag. On the first bag,
                // values is null and minInclusive - 1 is used, which no value in the range can
                // equal.
                int lastValue = values?.Last() ?? (minInclusive - 1);
                int count = Count();

                values = new List<int>(count);

                for (int i = 0; i < count; i++) {
                    values.Add(minInclusive + i);
                }

                // Fisher-Yates shuffle: each slot from the end swaps with a random slot at or
                // before it. Random.Range with ints excludes the upper bound, hence i + 1.
                for (int i = count - 1; i > 0; i--) {
                    int j = Random.Range(0, i + 1);
                    (values[i], values[j]) = (values[j], values[i]);
                }

                // Stops the same value from appearing twice in a row across bags. Example: bag
                // [4,2,3] after a bag ending in 4 swaps slot 0 with a random later slot, giving
                // [2,4,3] or [3,2,4].
                if (count > 1 && values[0] == lastValue) {
                    int newIndex = Random.Range(1, count);
                    values[0] = values[newIndex];
                    values[newIndex] = lastValue;
                }
            }

            private int Count() {
                return Math.Abs(maxExclusive - minInclusive);
            }
        }

        public int damageMinInclusive;
        public int damageMaxExclusive;

        /// <summary>
        /// Static and keyed by card id, so bag state is shared by every instance of a card and
        /// persists across combats for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, PseudorandomClass> PseudorandomClasses = new();

        public override void Process(CombatState state) {
            int damage = GetNextPseudorandomValue();

            CardInstanceStats.ConstantDamageModifier modifier = new CardInstanceStats.ConstantDamageModifier
            {
                id = "random_damage",
                damage = damage
            };

            state.QueueHandler().CardModifiers().Add(modifier);
            state.QueueItemCompleted();
        }

        private int GetNextPseudorandomValue()
        {
            // A null card id falls into the "" key, so every card without an id shares one bag.
            string cardId = CardControl().cardId ?? "";

            // TryAdd keeps the first entry for an id, so the range recorded first for a card is
            // used from then on, even if a later item has different bounds.
            PseudorandomClasses.TryAdd(cardId, new()
            {
                minInclusive = damageMinInclusive,
                maxExclusive = damageMaxExclusive
            });

            return PseudorandomClasses[cardId].NextValue();
        }
    }
}
