/*
 * Empty AbstractCharacter subclass that only adds its own create-asset menu entry.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Logic.Characters
{
    [CreateAssetMenu(fileName = "BladeDancer", menuName = "Characters/BladeDancer")]
    public class BladeDancer : AbstractCharacter
    {
    }
}
