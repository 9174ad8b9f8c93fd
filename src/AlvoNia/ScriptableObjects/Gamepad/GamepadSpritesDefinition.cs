/*
 * Asset holding three string-to-sprite maps, one per gamepad family (Xbox, PlayStation and
 * Switch), created from the Gamepad/Sprites editor menu.
 */
using CALRIVAN.Serialization;
using UnityEngine;

namespace AlvoNia.ScriptableObjects.Gamepad
{
    [CreateAssetMenu(fileName = "GamepadSpritesDefinition", menuName = "Gamepad/Sprites")]
    public class GamepadSpritesDefinition : ScriptableObject
    {
        public GenericDictionary<string, Sprite> xboxList = new GenericDictionary<string, Sprite>();
        public GenericDictionary<string, Sprite> psList = new GenericDictionary<string, Sprite>();
        public GenericDictionary<string, Sprite> switchList = new GenericDictionary<string, Sprite>();
    }
}
