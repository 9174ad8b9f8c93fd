/*
 * An editor-created asset listing states, where each state pairs a character id with a deck id,
 * both stored as plain strings.
 */
using System;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "CharacterStateDefinition", menuName = "Misc/CharacterStateDefinition")]
    public class CharacterStateDefinition : ScriptableObject
    {
        [Serializable]
        public class State
        {
            public string characterId;
            public string deckId;
        }
        
        public State[] states;
    }
}
