/*
 * An editor-created asset describing one heist: its id, an addressable scene prefab, a loading
 * screen prefab, a graph TextAsset, its events, per-team definitions and addressable sounds.
 */
using System.Collections.Generic;
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "HeistDefinition", menuName = "Heist/Definition")]
    public class HeistDefinition : ScriptableObject
    {
        public string heistId;
        
        public AssetReference scenePrefab;
        public LoadingScreenControl loadingScreenPrefab;

        public TextAsset heistGraph;
        
        public List<HeistEventDefinition> events;

        public GenericDictionary<HeistTeam, TeamDefinition> teams;

        public List<AssetReference> sounds;
    }
}
