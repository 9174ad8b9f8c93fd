/*
 * An editor-created asset mapping each card type to a sprite.
 */
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Serialization;
using UnityEngine;

namespace ScriptableObjects
{
    [CreateAssetMenu(fileName = "cardtypeicons", menuName = "Cards/Card Type Icons")]
    public class CardTypeIcons : ScriptableObject
    {
        public GenericDictionary<CardInstanceStats.CardType, Sprite> sprites;
    }
}
