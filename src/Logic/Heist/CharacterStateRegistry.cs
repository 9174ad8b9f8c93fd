/*
 * An editor-created asset mapping string keys to character state definition assets, with no lookup
 * helper of its own.
 */
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "CharacterStateRegistry", menuName = "Misc/CharacterStateRegistry")]
    public class CharacterStateRegistry : ScriptableObject
    {
        public GenericDictionary<string, CharacterStateDefinition> states;
    }
}
