/*
 * An editor-created asset mapping heist ids to definitions; ById indexes the dictionary directly,
 * with no fallback for an unknown id.
 */
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "HeistRegistry", menuName = "Heist/Registry")]
    public class HeistRegistry : ScriptableObject
    {
        public GenericDictionary<string, HeistDefinition> heists;

        public HeistDefinition ById(string id)
        {
            return heists[id];
        }
    }
}
