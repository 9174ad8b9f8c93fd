/*
 * Asset holding the four sprites a map node shows, one per display state.
 */
using UnityEngine;

namespace Agents.HeistMap.Nodes
{
    [CreateAssetMenu(fileName = "Icon", menuName = "Heist/Map/Icon")]
    public class HeistNodeIcon : ScriptableObject
    {
        public Sprite inactive;
        public Sprite active;
        public Sprite selectable;
        public Sprite depleted;
    }
}
