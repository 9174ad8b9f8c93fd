/*
 * Asset types that hold parameters for animation steps: camera shake and move, arena animations,
 * character movement, hits, visual effects and skeleton attachments. Each CreateAssetMenu entry
 * lets these assets be created from the Animations menu in the editor, and each asset carries only
 * data for other code to read.
 */
using UnityEngine;

namespace AlvoNia.ScriptableObjects.Animations
{
    [CreateAssetMenu(fileName = "CameraShakeProperties", menuName = "Animations/CameraShakeProperties")]
    public class CameraShakeProperties : ScriptableObject
    {
        public float duration;
        public float magnitude;
    }

    [CreateAssetMenu(fileName = "CameraMoveProperties", menuName = "Animations/CameraMoveProperties")]
    public class CameraMoveProperties: ScriptableObject
    {
        public float duration;
        public Vector2 targetPosition;
        public Vector2 targetScale;
    }

    [CreateAssetMenu(fileName = "ArenaAnimationProperties", menuName = "Animations/ArenaAnimationProperties")]
    public class ArenaAnimationProperties : ScriptableObject
    {
        public string animationId;
    }

    [CreateAssetMenu(fileName = "CharacterMovementProperties", menuName = "Animations/CharacterMovementProperties")]
    public class CharacterMovementProperties : ScriptableObject
    {
        /// <summary>
        /// Assets saved with a field named speed load that value into duration.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("speed")]
        public float duration;
    }

    [CreateAssetMenu(fileName = "HitProperties", menuName = "Animations/HitProperties")]
    public class HitProperties : ScriptableObject
    {
        public string vfx;
        public bool ignoreShield;
    }
    
    [CreateAssetMenu(fileName = "VFXProperties", menuName = "Animations/VFXProperties")]
    public class VFXProperties : ScriptableObject
    {
        public string vfx;
        public bool ignoreShield;
    }

    [CreateAssetMenu(fileName = "AttachmentProperties", menuName = "Animations/AttachmentProperties")]
    public class AttachmentProperties : ScriptableObject
    {
        /// <summary>
        /// Names a slot and the attachment to place in it.
        /// </summary>
        public string slotName;
        public string attachmentName;
    }
}
