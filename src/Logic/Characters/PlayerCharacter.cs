/*
 * Standalone data asset, not an AbstractCharacter, that pairs a character id and a deck id with
 * addressable prefab and sound bank references.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Characters
{
    [CreateAssetMenu(fileName = "PlayerCharacter", menuName = "Characters/PlayerCharacter")]
    public class PlayerCharacter : ScriptableObject
    {
        public string characterId;
        public string deckId;
        public AssetReference playerPrefab;
        public AssetReference soundBank;
    }
}
