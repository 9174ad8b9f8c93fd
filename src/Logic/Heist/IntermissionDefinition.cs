/*
 * An editor-created asset for one intermission. It holds a loading screen prefab, a graph
 * TextAsset, addressable references looked up by string key, and addressable sounds.
 */
using System.Collections.Generic;
using Agents.Main;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "IntermissionDefinition", menuName = "Intermission/Definition")]
    public class IntermissionDefinition : ScriptableObject
    {
        public LoadingScreenControl loadingScreenPrefab;

        public TextAsset intermissionGraph;
        
        public GenericDictionary<string, AssetReference> references;        // generic; use keys to find references
        
        public List<AssetReference> sounds;
    }
}
