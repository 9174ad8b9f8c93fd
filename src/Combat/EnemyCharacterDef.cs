/*
 * Serializable pairing of an enemy character with an addressable reference to its deck definition.
 */
using System;
using Logic.Characters;
using UnityEngine.AddressableAssets;

namespace Combat
{
    [Serializable]
    public struct EnemyCharacterDef
    {
        public EnemyCharacter character;
        public AssetReferenceT<DeckDefinition> deckDefinitionRef;
    }
}
