/*
 * An editor-created asset mapping string keys to market state definitions, with no lookup method
 * of its own.
 */
using CALRIVAN.Serialization;
using UnityEngine;

namespace Logic.Heist
{
    [CreateAssetMenu(fileName = "MarketStateRegistry", menuName = "Intermission/MarketStateRegistry")]
    public class MarketStateRegistry : ScriptableObject
    {
        public GenericDictionary<string, MarketStateDefinition> states;
    }
}
