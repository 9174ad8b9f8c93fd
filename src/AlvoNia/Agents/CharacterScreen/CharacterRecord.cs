/*
 * Serializable per-character screen settings: which stat rows to show, the avatar object to
 * toggle, and a runtime-only flag set by the deck-size check.
 */
using System;
using UnityEngine;

namespace AlvoNia.Agents.CharacterScreen
{
    [Serializable]
    public class CharacterRecord
    {
        public string characterId;

        public bool displayShield;
        public bool displayAP;
        public bool displayHandSize;
        public bool displayDeckSize;
        public bool displayMemory;
        public bool displayStackSize;

        [NonSerialized] public bool invalidDeckSize;
        
        public GameObject avatar;
    }
}
