/*
 * Predefined card list asset that converts to and from saved deck progress. ToDeckData copies each
 * entry's count, limit, visibility, usage and upgrade id into a PlayerDeckData record keyed by the
 * prefab's card id. ApplyData writes saved records back onto a clone of the asset.
 */
using System;
using System.Linq;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Combat
{
    [CreateAssetMenu(fileName = "PredefinedDeck", menuName = "Cards/Predefined Deck")]
    public class DeckDefinition : ScriptableObject
    {
        public enum DeckType
        {
            Combat,
            Hacking
        }
        public DeckType deckType;
        [SerializeField]
        public CardDefinitionItem[] cards;

        public PlayerDeckData ToDeckData()
        {
            var recordArray = new PlayerDeckData.CardDefinitionItemData[cards.Length];
            for (var index = 0; index < cards.Length; ++index)
            {
                recordArray[index].count = cards[index].Count;
                recordArray[index].limit = cards[index].Limit;
                recordArray[index].cardId = cards[index].cardPrefab.cardId;
                recordArray[index].visible = cards[index].Visible;
                recordArray[index].usageCount = cards[index].UsageCount;
                recordArray[index].upgradedToId = cards[index].UpgradedToId;
            }

            var data = new PlayerDeckData
            {
                cardRecords = recordArray
            };
            return data;
        }

        public CardDefinitionItem ById(string cardId)
        {
            // First throws InvalidOperationException when no card has that id.
            return cards.First(card => card.cardPrefab.cardId == cardId);
        }

        public DeckDefinition ApplyData(PlayerDeckData? currentProgressDeck)
        {
            if (currentProgressDeck == null)
            {
                throw new Exception("Invalid deck");
            }

            // Records are applied to a clone made with Instantiate, and that clone is what gets
            // returned.
            var definition = Instantiate(this);
            foreach (var cardRecord in currentProgressDeck.Value.cardRecords)
            {
                // Cards are matched by prefab card id. A record with no match is logged and
                // skipped, and definition cards with no record keep their asset values. When two
                // records share an id, the later one wins.
                var card = definition.cards.FirstOrDefault(item => item.cardPrefab.cardId == cardRecord.cardId);
                if (card == null)
                {
                    Debug.LogWarning("Missing card (" + cardRecord.cardId + ") in definition for " + this.name);
                    continue;
                }

                card.Limit = cardRecord.limit;
                card.Count = cardRecord.count;
                card.Visible = cardRecord.visible;
            	card.UsageCount = cardRecord.usageCount;
                card.UpgradedToId = cardRecord.upgradedToId;
            }

            return definition;
        }
    }
}
