/*
 * Editor-creatable asset pairing an avatar's attack timeline with its hit timeline.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Animation
{
    [CreateAssetMenu(fileName = "AvatarAnimation", menuName = "Avatar/Animations")]
    public class AvatarAnimations : ScriptableObject
    {
        public TimelineAsset attack;
        public TimelineAsset hit;
    }
}
