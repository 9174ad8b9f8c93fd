/*
 * Serializable entry for one card in a player's list, holding the card prefab with its copy count,
 * limit, usage count, visibility flag and UpgradedToId.
 */
using System;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using UnityEngine;
using YamlDotNet.Serialization;

namespace Agents.HeistEvents.Combat.Players
{
    [Serializable] 
    public class CardDefinitionItem
    {
        /// <summary>
        /// count and limit stay private but are serialized by Unity; Count and Limit read and write
        /// them without checks.
        /// </summary>
        [SerializeField] private int count;
        [SerializeField] private int limit;
        
        public CardInstanceControl cardPrefab;
        public int UsageCount;
        public bool Visible;
        public string UpgradedToId;

        public int Count
        {
            get => count;
            set => count = value;
        }
        
        public int Limit
        {
            get => limit;
            set => limit = value;
        }

        public string toString()
        {
            return $"card id:{cardPrefab.cardId} count:{Count} limit:{Limit} visible:{Visible} upgradedToId:{UpgradedToId}";
        }
    }
}
