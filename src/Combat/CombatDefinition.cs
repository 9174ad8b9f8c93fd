/*
 * Combat setup asset listing human and AI participants, a sound event name and loot; each human
 * entry wraps a character and exposes that character's deck id.
 */
using System;
using CALRIVAN.Serialization;
using Logic.Characters;
using UnityEngine;

namespace Combat
{
    [Serializable]
    public struct PlayerCharacterDef
    {
        public PlayerCharacter character;

        public string DeckId() { return character.deckId; }
    }

    [CreateAssetMenu(fileName = "Combat", menuName = "Combat")]
    public class CombatDefinition : ScriptableObject
    {
        public PlayerCharacterDef[] humanPlayers;
        public EnemyCharacterDef[] aiPlayers;
        public string soundEventName;
        public Loot[] lootItems;
    }
}
