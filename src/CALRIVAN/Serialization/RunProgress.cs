/*
 * Per-run progress that adds an alertness flag to the shared Progress base and counts how often
 * each card in a deck is played. When a card's count reaches its upgrade limit, an upgrade loot
 * item for that card is queued.
 */
using System;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class RunProgress : Progress
    {
        public bool alertness;

        public int IncreaseCardUsage(string deckId, string cardId, Agents.Common.Cards.CardInstance.CardInstanceStats cardStats)
        {
            var deck = GetDeckData(deckId);
            for (var i = 0; i < deck.cardRecords.Length; i++)
            {
                // Only the first record with a matching cardId is counted; if none matches, the
                // method returns 0.
                if (deck.cardRecords[i].cardId != cardId)
                {
                    continue;
                }
                var record = deck.cardRecords[i];
                record.usageCount = record.usageCount + 1;
                deck.cardRecords[i] = record;
                // The equality test queues the upgrade only on the use that hits the limit. With
                // limit 3, the third use queues it and later uses do not. A limit of 0 or less
                // never queues one.
                if (cardStats.upgradeLimit > 0 && cardStats.upgradeLimit == record.usageCount)
                {
                    AddLootItem(new LootItemCardUpgrade(deckId, cardId));
                }
                return record.usageCount;
            }
            return 0;
        }
    }
}
