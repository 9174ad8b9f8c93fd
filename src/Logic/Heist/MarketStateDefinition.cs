/*
 * An editor-created asset listing what a market offers: cards identified by a card id and a deck
 * id, and cyberware identified by id. Each item carries an integer price and a flag that marks it
 * as new.
 */
using System;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "MarketStateDefinition", menuName = "Intermission/MarketStateDefinition")]
    public class MarketStateDefinition : ScriptableObject
    {
        [Serializable]
        public struct CardState
        {
            public string cardId;
            public string deckId;
            public int price;
            public bool markAsNew;
        }
        
        [Serializable]
        public struct CyberwareState
        {
            public string cyberwareId;
            public bool markAsNew;
            public int price;
        }

        public CardState[] cardStates;
        public CyberwareState[] cyberwareStates;
    }
}
