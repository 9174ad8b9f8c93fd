/*
 * Editor-created data asset for a character class: a name, an addressable prefab and sound bank,
 * starting stats, two sprites, and a human or robot kind.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
 using UnityEngine.Serialization;

 namespace Logic.Characters
{
    [CreateAssetMenu(fileName = "AbstractCharacter", menuName = "Characters/AbstractCharacter")]
    public class AbstractCharacter : ScriptableObject
    {
        public enum CharacterKind
        {
            Human,
            Robot
        }

        /// <summary>
        /// Lets assets saved under the older field name still load their value into this field.
        /// </summary>
        [FormerlySerializedAs("characterName")]
        public string characterClassName;

        public AssetReference playerPrefab;
        public AssetReference soundBank;
        
        public int initHP = 10;
        public int initShield;
        public int initAP = 3;
        public int initHandSize = 4;

        public Sprite corporationImage;
        public Sprite characterImage;
        
        public CharacterKind kind;
    }
}
