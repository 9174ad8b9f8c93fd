/*
 * Treats DeckCards as a stack whose top card is the last list element.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace VisualMockup
{
    public class DeckHolder : MonoBehaviour
    {
        public List<CardReferenceHolder> DeckCards;
        public TMP_Text CounterText;
    
        public CardReferenceHolder DrawCard()
        {
            // An empty deck returns null; otherwise the last card is removed and returned.
            if (DeckCards.Count == 0) return null;
            CardReferenceHolder cardToReturn = DeckCards[^1];
            DeckCards.RemoveAt(DeckCards.Count - 1);
            return cardToReturn;
        }
    }
}
