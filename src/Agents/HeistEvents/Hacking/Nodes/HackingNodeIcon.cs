using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    // Common reference holder for all sprites/icons for nodes types in single game level.
    [CreateAssetMenu(fileName = "Icon", menuName = "Heist/Hacking/Icon")]
    public class HackingNodeIcon : ScriptableObject
    {
        /// <summary>
        /// HackingNodeConnection.UpdateState picks these sprites. Each must be assigned for its
        /// connection state.
        /// </summary>
        public Sprite inactive;
        public Sprite interactive;
        public Sprite captured;
        public Sprite destroyed;
        public Sprite invisible;
        public Sprite inaccessible;
    }
}
