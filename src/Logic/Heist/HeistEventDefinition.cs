/*
 * Serializable data for one event inside a heist: a name, an addressable scene prefab, a combat
 * definition, a graph TextAsset and addressable sounds.
 */
using System;
using System.Collections.Generic;
using Combat;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Heist
{
    [Serializable]
    public class HeistEventDefinition
    {
        public string eventName;
        
        public AssetReference scenePrefab;
        
        public CombatDefinition combatDefinition;
        
        public TextAsset graphDefinition;
        
        public List<AssetReference> sounds;
    }
}
