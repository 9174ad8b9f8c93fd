/*
 * An editor-created asset mapping string ids to intermission definitions; ById reads the
 * dictionary directly, with no handling of a missing id.
 */
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "IntermissionRegistry", menuName = "Intermission/Registry")]
    public class IntermissionRegistry : ScriptableObject
    {
        public GenericDictionary<string, IntermissionDefinition> intermissions;

        public IntermissionDefinition ById(string id)
        {
            return intermissions[id];
        }
    }
}
