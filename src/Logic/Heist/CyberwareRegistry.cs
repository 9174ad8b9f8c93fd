/*
 * An editor-created asset holding cyberware entries keyed by string. Each entry names a character
 * id, an icon and a list of mods, and each mod pairs a kind with an integer value.
 */
using System;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "CyberwareRegistry", menuName = "Intermission/CyberwareRegistry")]
    public class CyberwareRegistry : ScriptableObject
    {
        [Serializable]
        public struct Cyberware
        {
            public string id;
            public string characterId;

            public Sprite icon;

            public CyberwareMod[] mods;
        }
        
        [Serializable]
        public struct CyberwareMod
        {
            /// <summary>
            /// Every kind has an explicit number, and the numbers run out of declaration order, so
            /// stored values follow the numbers. Reordering these lines is harmless, but
            /// renumbering a kind changes what saved data means.
            /// </summary>
            public enum Kind
            {
                MaxAP = 1,
                MaxHP = 2,
                MaxHandSize = 3,
                DeckSize = 4,
                StartShield = 5,
                Memory = 15,
                StackSize = 16,
                StartSlow = 6,
                StartToxic = 7,
                StartBleed = 8,
                StartBurn = 9,
                StartStun = 10,
                StartInjury = 11,
                StartHaste = 12,
                StartStealth = 13,
                StartPayback = 14,
            }
            
            public Kind kind;
            public int value;
        }
        
        public GenericDictionary<string, Cyberware> cyberware;

        public Cyberware ById(string id)
        {
            return cyberware[id];
        }
    }
}
